-- EDM reinsurance treaties of one portfolio, one row per treaty.
-- Parameters: @PortfolioId (portinfo.PORTINFOID as text), @CurrencyTo (currency code), @IsCurrencyConvert (bit).
-- With @IsCurrencyConvert = 1, the amounts are converted from the treaty's CURRENCY to @CurrencyTo with
-- RMS_USERCONFIG's currfx (XFACTOR = units per 1 USD): amount * XFACTOR(@CurrencyTo) / XFACTOR(CURRENCY).
SELECT
    r.REINSID AS Reinsurance_ID,
    r.TREATYNUM AS TreatyNumber,
    r.TREATYNAME AS TreatyName,
    r.REINSNAME AS ReinsurerName,
    IIF(@IsCurrencyConvert = 1, @CurrencyTo, r.CURRENCY) AS Currency,
    IIF(@IsCurrencyConvert = 1, ROUND(CAST(r.OCCLIMIT AS FLOAT) * fxTo.XFACTOR / fxFrom.XFACTOR, 2), CAST(r.OCCLIMIT AS FLOAT)) AS OccurrenceLimit,
    IIF(@IsCurrencyConvert = 1, ROUND(CAST(r.ATTACHPT AS FLOAT) * fxTo.XFACTOR / fxFrom.XFACTOR, 2), CAST(r.ATTACHPT AS FLOAT)) AS Attachment,
    CAST(r.PCNTCEDED AS FLOAT) AS PercentCeded
FROM reinsinf AS r
LEFT JOIN [RMS_USERCONFIG].[dbo].[currfx] AS fxFrom ON fxFrom.CODE = r.CURRENCY
LEFT JOIN [RMS_USERCONFIG].[dbo].[currfx] AS fxTo ON fxTo.CODE = @CurrencyTo
WHERE r.PORTINFOID = @PortfolioId
ORDER BY r.REINSID
