-- SQL Server only: the currency page runs this for a CEDE server that has no AIRUserSetting database
-- (SqlServerService.CreateCurrency, any failure ignored). It creates the database AIRUserSetting and its table
-- tCurrencyExchangeRateSetConversion with rate set 1 holding USD (ExchangeRate = units per 1 USD), so an export
-- without conversion, or in USD, can go on; other rates are the user's to add. The table is created through EXEC
-- because the database does not exist yet when the batch is compiled.
CREATE DATABASE AIRUserSetting;
EXEC ('CREATE TABLE AIRUserSetting.dbo.tCurrencyExchangeRateSetConversion (CurrencyExchangeRateSetSID INT NOT NULL, CurrencyCode NVARCHAR(3) NOT NULL, ExchangeRate FLOAT NOT NULL)');
EXEC ('INSERT INTO AIRUserSetting.dbo.tCurrencyExchangeRateSetConversion (CurrencyExchangeRateSetSID, CurrencyCode, ExchangeRate) VALUES (1, ''USD'', 1.0)');
