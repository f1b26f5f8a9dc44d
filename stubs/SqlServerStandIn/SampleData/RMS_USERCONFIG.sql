-- Stand-in for the RMS_USERCONFIG database (SQLite, built by the SQL Server stand-in): its currency table.
-- XFACTOR = units of the currency per 1 USD; XDATE = the date of the rate (yyyy-MM-dd).
CREATE TABLE currfx (CODE TEXT, XFACTOR REAL, XDATE TEXT);
INSERT INTO currfx VALUES
  ('USD', 1.0, '2024-06-30'),
  ('EUR', 0.9, '2024-06-30'),
  ('GBP', 0.8, '2024-06-30'),
  ('JPY', 150.0, '2024-06-30'),
  ('CAD', 1.35, '2024-06-30');
