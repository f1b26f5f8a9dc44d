-- Stand-in for a customer's EDM database (SQLite, built by the SQL Server stand-in): the tables the export's EDM SQL reads.
-- Portfolios: 1 Florida Homeowners (6 locations, 3 policies, 2 treaties, special conditions),
-- 2 Europe Commercial (4 locations, 2 policies, 1 treaty), 3 Marine Cargo (1 policy, no locations, no treaty).

CREATE TABLE DBAttribute (Attribute TEXT, Value TEXT);
INSERT INTO DBAttribute VALUES ('DBSCHEMA', '18.0'), ('DBTYPE', 'EDM');

CREATE TABLE portinfo (PORTINFOID INTEGER PRIMARY KEY, PORTNAME TEXT);
INSERT INTO portinfo VALUES
  (1, 'Florida Homeowners'),
  (2, 'Europe Commercial'),
  (3, 'Marine Cargo');

-- Accounts and which portfolio holds them
CREATE TABLE accgrp (ACCGRPID INTEGER PRIMARY KEY, ACCGRPNUM TEXT, ACCGRPNAME TEXT);
INSERT INTO accgrp VALUES
  (1, 'ACC-FL-001', 'Sunshine Homes'),
  (2, 'ACC-FL-002', 'Gulf Coast Realty, LLC'),
  (3, 'ACC-EU-001', 'Rhine Logistics'),
  (4, 'ACC-EU-002', 'Thames Retail'),
  (5, 'ACC-MC-001', 'Harbour Shipping');

CREATE TABLE portacct (PORTINFOID INTEGER, ACCGRPID INTEGER);
INSERT INTO portacct VALUES (1, 1), (1, 2), (2, 3), (2, 4), (3, 5);

-- Policies; amounts in POLICYCUR
CREATE TABLE policy (
  POLICYID INTEGER PRIMARY KEY, ACCGRPID INTEGER, POLICYNUM TEXT, LOBNAME TEXT,
  INCEPTDATE TEXT, EXPIREDATE TEXT, POLICYCUR TEXT,
  BLANLIMAMT REAL, BLANDEDAMT REAL, BLANPREAMT REAL);
INSERT INTO policy VALUES
  (1, 1, 'POL-FL-001', 'Homeowners', '2024-01-01', '2024-12-31', 'USD', 5000000.0, 25000.0, 42000.0),
  (2, 1, 'POL-FL-002', 'Homeowners', '2024-01-01', '2024-12-31', 'USD', 2000000.0, 10000.0, 18000.0),
  (3, 2, 'POL-FL-003', 'Commercial', '2024-04-01', '2025-03-31', 'USD', 3000000.0, 50000.0, 30000.0),
  (4, 3, 'POL-EU-001', 'Commercial', '2024-01-01', '2024-12-31', 'EUR', 4000000.0, 20000.0, 25000.0),
  (5, 4, 'POL-EU-002', 'Commercial', '2024-07-01', '2025-06-30', 'GBP', 1000000.0, 5000.0, 9000.0),
  (6, 5, 'POL-MC-001', 'Marine', '2024-01-01', '2024-12-31', 'USD', 750000.0, 7500.0, 6000.0);

-- Locations; BLDGCLASS is the construction code (see src/EdmVersion/EDM/Translate/Construction.xml,
-- code '9' has no row there), CURRENCY the currency of the location's coverage values
CREATE TABLE loc (
  LOCID INTEGER PRIMARY KEY, ACCGRPID INTEGER, LOCNUM TEXT, LOCNAME TEXT,
  CITY TEXT, STATECODE TEXT, POSTALCODE TEXT, CNTRYCODE TEXT,
  LATITUDE REAL, LONGITUDE REAL, BLDGCLASS TEXT, OCCTYPE TEXT, YEARBUILT INTEGER, CURRENCY TEXT);
INSERT INTO loc VALUES
  (1, 1, 'L-001', 'Miami House', 'Miami', 'FL', '33101', 'US', 25.7617, -80.1918, '1', '1', 1995, 'USD'),
  (2, 1, 'L-002', 'Tampa House', 'Tampa', 'FL', '33602', 'US', 27.9506, -82.4572, '2', '1', 2001, 'USD'),
  (3, 1, 'L-003', 'Orlando House', 'Orlando', 'FL', '32801', 'US', 28.5383, -81.3792, '1', '1', 1988, 'USD'),
  (4, 2, 'L-004', 'Naples Office', 'Naples', 'FL', '34102', 'US', 26.142, -81.7948, '3', '2', 2010, 'USD'),
  (5, 2, 'L-005', 'Pensacola Shop', 'Pensacola', 'FL', '32502', 'US', 30.4213, -87.2169, '4', '2', 2015, 'USD'),
  (6, 2, 'L-006', 'Key West "Conch" Villa', 'Key West', 'FL', '33040', 'US', 24.5551, -81.78, '9', '1', 1975, 'USD'),
  (7, 3, 'L-101', 'Cologne Warehouse', 'Cologne', '', '50667', 'GM', 50.9375, 6.9603, '3', '3', 1998, 'EUR'),
  (8, 3, 'L-102', 'Paris Depot', 'Paris', '', '75001', 'FR', 48.8566, 2.3522, '2', '3', 2005, 'EUR'),
  (9, 4, 'L-103', 'London Store', 'London', '', 'EC1A 1BB', 'UK', 51.5074, -0.1278, '2', '2', 1960, 'GBP'),
  (10, 4, 'L-104', 'Manchester Store', 'Manchester', '', 'M1 1AE', 'UK', 53.4808, -2.2426, '4', '2', 1990, 'GBP');

-- Coverage values per location (LOSSTYPE 1 building, 2 contents, 3 business interruption)
CREATE TABLE loccvg (LOCCVGID INTEGER PRIMARY KEY, LOCID INTEGER, LOSSTYPE INTEGER, VALUEAMT REAL);
INSERT INTO loccvg VALUES
  (1, 1, 1, 1000000.0), (2, 1, 2, 200000.0), (3, 1, 3, 50000.0),
  (4, 2, 1, 800000.0), (5, 2, 2, 150000.0),
  (6, 3, 1, 600000.0), (7, 3, 2, 100000.0), (8, 3, 3, 20000.0),
  (9, 4, 1, 2000000.0), (10, 4, 2, 500000.0), (11, 4, 3, 250000.0),
  (12, 5, 1, 1500000.0), (13, 5, 2, 300000.0),
  (14, 6, 1, 900000.0), (15, 6, 2, 100000.0),
  (16, 7, 1, 3000000.0), (17, 7, 2, 1000000.0), (18, 7, 3, 400000.0),
  (19, 8, 1, 1200000.0), (20, 8, 2, 300000.0),
  (21, 9, 1, 700000.0), (22, 9, 2, 200000.0), (23, 9, 3, 100000.0),
  (24, 10, 1, 500000.0), (25, 10, 2, 100000.0);

-- Special conditions (policy conditions) and the locations each applies to; amounts in the policy's currency
CREATE TABLE policyconditions (
  POLICYCONDITIONID INTEGER PRIMARY KEY, POLICYID INTEGER, CONDITIONNAME TEXT, CONDITIONTYPE INTEGER,
  CONDLIMIT REAL, CONDDED REAL, PARENTID INTEGER);
INSERT INTO policyconditions VALUES
  (1, 1, 'Coastal Sublimit', 1, 1000000.0, 10000.0, NULL),
  (2, 1, 'Miami Wind', 2, 500000.0, 5000.0, 1),
  (3, 3, 'Office Flood', 1, 250000.0, 2500.0, NULL);

CREATE TABLE condcriteria (POLICYCONDITIONID INTEGER, LOCID INTEGER);
INSERT INTO condcriteria VALUES (1, 1), (2, 1), (1, 2), (3, 4);

-- Reinsurance treaties per portfolio; amounts in CURRENCY
CREATE TABLE reinsinf (
  REINSID INTEGER PRIMARY KEY, PORTINFOID INTEGER, TREATYNUM TEXT, TREATYNAME TEXT, REINSNAME TEXT,
  CURRENCY TEXT, OCCLIMIT REAL, ATTACHPT REAL, PCNTCEDED REAL);
INSERT INTO reinsinf VALUES
  (1, 1, 'TR-FL-1', 'Florida Cat XL', 'Alpha Re', 'USD', 10000000.0, 5000000.0, 100.0),
  (2, 1, 'TR-FL-2', 'Florida Quota Share', 'Beta Re', 'USD', 20000000.0, 0.0, 25.0),
  (3, 2, 'TR-EU-1', 'Europe Cat XL', 'Gamma Re', 'EUR', 15000000.0, 2000000.0, 50.0);
