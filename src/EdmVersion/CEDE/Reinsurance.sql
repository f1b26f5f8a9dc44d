-- CEDE reinsurance treaties of one exposure set, one row per treaty.
-- Parameters: @ExposureSetSID (tExposureSet.ExposureSetSID as text), @TagCurrency (currency code), @IsCurrencyCon ('1' or '0').
-- With @IsCurrencyCon = '1', the amounts are converted from the treaty's Currency to @TagCurrency with AIRUserSetting's
-- tCurrencyExchangeRateSetConversion, rate set 1 (ExchangeRate = units per 1 USD): amount * rate(@TagCurrency) / rate(Currency).
SELECT
    t.TreatySID AS Reinsurance_ID,
    t.TreatyID AS TreatyNumber,
    t.TreatyName AS TreatyName,
    t.ReinsurerName AS ReinsurerName,
    IIF(@IsCurrencyCon = '1', @TagCurrency, t.Currency) AS Currency,
    IIF(@IsCurrencyCon = '1', ROUND(CAST(t.OccLimit AS FLOAT) * fxTo.ExchangeRate / fxFrom.ExchangeRate, 2), CAST(t.OccLimit AS FLOAT)) AS OccurrenceLimit,
    IIF(@IsCurrencyCon = '1', ROUND(CAST(t.OccAttachment AS FLOAT) * fxTo.ExchangeRate / fxFrom.ExchangeRate, 2), CAST(t.OccAttachment AS FLOAT)) AS Attachment,
    CAST(t.PercentCeded AS FLOAT) AS PercentCeded
FROM tTreaty AS t
LEFT JOIN [AIRUserSetting].[dbo].[tCurrencyExchangeRateSetConversion] AS fxFrom
    ON fxFrom.CurrencyCode = t.Currency AND fxFrom.CurrencyExchangeRateSetSID = 1
LEFT JOIN [AIRUserSetting].[dbo].[tCurrencyExchangeRateSetConversion] AS fxTo
    ON fxTo.CurrencyCode = @TagCurrency AND fxTo.CurrencyExchangeRateSetSID = 1
WHERE t.ExposureSetSID = @ExposureSetSID
ORDER BY t.TreatySID
