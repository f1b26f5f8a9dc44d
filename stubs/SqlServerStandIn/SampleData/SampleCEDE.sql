-- Stand-in for a customer's CEDE database (SQLite, built by the SQL Server stand-in): the tables the export's CEDE SQL reads.
-- Exposure sets: 1 US Commercial (2 contracts, 4 locations, 2 treaties, special conditions),
-- 2 Japan Property (1 contract, 2 locations, 1 treaty, amounts in JPY).

CREATE TABLE tDBVersion (version TEXT);
INSERT INTO tDBVersion VALUES ('10.0');

CREATE TABLE tExposureSet (ExposureSetSID INTEGER PRIMARY KEY, ExposureSetName TEXT);
INSERT INTO tExposureSet VALUES (1, 'US Commercial'), (2, 'Japan Property');

-- Contracts (the policies); amounts in Currency
CREATE TABLE tContract (
  ContractSID INTEGER PRIMARY KEY, ExposureSetSID INTEGER, ContractID TEXT, InsuredName TEXT,
  LineOfBusiness TEXT, Currency TEXT, InceptionDate TEXT, ExpirationDate TEXT,
  OccLimit REAL, OccAttachment REAL);
INSERT INTO tContract VALUES
  (1, 1, 'C-US-001', 'Lone Star Energy', 'Commercial', 'USD', '2024-01-01', '2024-12-31', 10000000.0, 100000.0),
  (2, 1, 'C-US-002', 'Bay Area Tech', 'Commercial', 'USD', '2024-03-01', '2025-02-28', 5000000.0, 50000.0),
  (3, 2, 'C-JP-001', 'Osaka Manufacturing', 'Commercial', 'JPY', '2024-04-01', '2025-03-31', 1500000000.0, 15000000.0);

-- Locations; replacement values A building, B other structures, C contents, D time element, in Currency
CREATE TABLE tLocation (
  LocationSID INTEGER PRIMARY KEY, ContractSID INTEGER, LocationID TEXT, LocationName TEXT,
  City TEXT, Area TEXT, PostalCode TEXT, CountryCode TEXT, Latitude REAL, Longitude REAL,
  ConstructionCode TEXT, OccupancyCode TEXT, YearBuilt INTEGER, Currency TEXT,
  ReplacementValueA REAL, ReplacementValueB REAL, ReplacementValueC REAL, ReplacementValueD REAL);
INSERT INTO tLocation VALUES
  (1, 1, 'LOC-US-1', 'Houston Plant', 'Houston', 'TX', '77002', 'US', 29.7604, -95.3698, '101', '311', 1990, 'USD', 4000000.0, 0.0, 1000000.0, 500000.0),
  (2, 1, 'LOC-US-2', 'Dallas Office', 'Dallas', 'TX', '75201', 'US', 32.7767, -96.797, '152', '301', 2005, 'USD', 2000000.0, 0.0, 400000.0, 100000.0),
  (3, 2, 'LOC-US-3', 'San Francisco HQ', 'San Francisco', 'CA', '94105', 'US', 37.7897, -122.3942, '152', '301', 2012, 'USD', 6000000.0, 0.0, 2000000.0, 1000000.0),
  (4, 2, 'LOC-US-4', 'San Jose Lab', 'San Jose', 'CA', '95113', 'US', 37.3382, -121.8863, '131', '301', 2018, 'USD', 3000000.0, 0.0, 1500000.0, 500000.0),
  (5, 3, 'LOC-JP-1', 'Osaka Factory', 'Osaka', '27', '530-0001', 'JA', 34.6937, 135.5023, '151', '311', 1985, 'JPY', 900000000.0, 0.0, 300000000.0, 100000000.0),
  (6, 3, 'LOC-JP-2', 'Kobe Warehouse', 'Kobe', '28', '650-0001', 'JA', 34.6901, 135.1955, '101', '321', 1999, 'JPY', 400000000.0, 0.0, 200000000.0, 0.0);

-- Special conditions (layer conditions) and the locations each applies to; amounts in the contract's currency
CREATE TABLE tLayerCondition (
  LayerConditionSID INTEGER PRIMARY KEY, ContractSID INTEGER, LayerConditionName TEXT, ConditionType INTEGER,
  CondLimit REAL, CondDeductible REAL, ParentConditionSID INTEGER);
INSERT INTO tLayerCondition VALUES
  (1, 1, 'Gulf Wind Sublimit', 1, 2000000.0, 25000.0, NULL),
  (2, 2, 'Quake Sublimit', 1, 1000000.0, 50000.0, NULL);

CREATE TABLE tLayerConditionLocationXref (LayerConditionSID INTEGER, LocationSID INTEGER);
INSERT INTO tLayerConditionLocationXref VALUES (1, 1), (1, 2), (2, 3);

-- Reinsurance treaties per exposure set; amounts in Currency
CREATE TABLE tTreaty (
  TreatySID INTEGER PRIMARY KEY, ExposureSetSID INTEGER, TreatyID TEXT, TreatyName TEXT, ReinsurerName TEXT,
  Currency TEXT, OccLimit REAL, OccAttachment REAL, PercentCeded REAL);
INSERT INTO tTreaty VALUES
  (1, 1, 'T-US-1', 'US Cat XL', 'Delta Re', 'USD', 20000000.0, 5000000.0, 100.0),
  (2, 1, 'T-US-2', 'US Per Risk', 'Epsilon Re', 'USD', 5000000.0, 1000000.0, 50.0),
  (3, 2, 'T-JP-1', 'Japan Quake XL', 'Zeta Re', 'JPY', 3000000000.0, 500000000.0, 100.0);
