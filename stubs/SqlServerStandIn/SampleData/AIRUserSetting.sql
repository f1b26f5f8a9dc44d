-- Stand-in for the AIRUserSetting database (SQLite, built by the SQL Server stand-in): its currency exchange rate sets.
-- ExchangeRate = units of the currency per 1 USD. The program reads rate set 1 only; set 2 is there to show that filter
-- (its EUR row would be a duplicate code, its CHF row an extra currency, if the filter were missing).
CREATE TABLE tCurrencyExchangeRateSetConversion (CurrencyExchangeRateSetSID INTEGER, CurrencyCode TEXT, ExchangeRate REAL);
INSERT INTO tCurrencyExchangeRateSetConversion VALUES
  (1, 'USD', 1.0),
  (1, 'EUR', 0.9),
  (1, 'GBP', 0.8),
  (1, 'JPY', 150.0),
  (2, 'EUR', 0.95),
  (2, 'CHF', 0.88);
