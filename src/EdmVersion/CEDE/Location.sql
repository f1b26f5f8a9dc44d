-- CEDE locations of one exposure set, one row per location.
-- Parameters: @ExposureSetSID (tExposureSet.ExposureSetSID as text), @TagCurrency (currency code), @IsCurrencyCon ('1' or '0').
-- With @IsCurrencyCon = '1', TIV is converted from the location's Currency to @TagCurrency with AIRUserSetting's
-- tCurrencyExchangeRateSetConversion, rate set 1 (ExchangeRate = units per 1 USD): amount * rate(@TagCurrency) / rate(Currency).
-- Velrolor_Special_Conditions: the location's special conditions as "name|policynum{}name|policynum".
SELECT
    l.LocationSID AS Location_ID,
    l.LocationID AS LocationNumber,
    l.LocationName AS LocationName,
    c.ContractID AS PolicyNumber,
    l.City AS City,
    l.Area AS State,
    l.PostalCode AS PostalCode,
    l.CountryCode AS CountryFips,
    l.Latitude AS Latitude,
    l.Longitude AS Longitude,
    l.ConstructionCode AS ConstructionCode,
    l.OccupancyCode AS OccupancyCode,
    l.YearBuilt AS YearBuilt,
    IIF(@IsCurrencyCon = '1', @TagCurrency, l.Currency) AS Currency,
    IIF(@IsCurrencyCon = '1',
        ROUND(CAST(l.ReplacementValueA + l.ReplacementValueB + l.ReplacementValueC + l.ReplacementValueD AS FLOAT) * fxTo.ExchangeRate / fxFrom.ExchangeRate, 2),
        CAST(l.ReplacementValueA + l.ReplacementValueB + l.ReplacementValueC + l.ReplacementValueD AS FLOAT)) AS TIV,
    COALESCE((SELECT STRING_AGG(CONCAT(lc.LayerConditionName, '|', lcc.ContractID), '{}')
              FROM tLayerConditionLocationXref AS x
              JOIN tLayerCondition AS lc ON lc.LayerConditionSID = x.LayerConditionSID
              JOIN tContract AS lcc ON lcc.ContractSID = lc.ContractSID
              WHERE x.LocationSID = l.LocationSID), '') AS Velrolor_Special_Conditions,
    (SELECT COUNT(*) FROM tLayerConditionLocationXref AS x WHERE x.LocationSID = l.LocationSID) AS Velrolor_Special_Conditions_Count
FROM tContract AS c
JOIN tLocation AS l ON l.ContractSID = c.ContractSID
LEFT JOIN [AIRUserSetting].[dbo].[tCurrencyExchangeRateSetConversion] AS fxFrom
    ON fxFrom.CurrencyCode = l.Currency AND fxFrom.CurrencyExchangeRateSetSID = 1
LEFT JOIN [AIRUserSetting].[dbo].[tCurrencyExchangeRateSetConversion] AS fxTo
    ON fxTo.CurrencyCode = @TagCurrency AND fxTo.CurrencyExchangeRateSetSID = 1
WHERE c.ExposureSetSID = @ExposureSetSID
ORDER BY l.LocationSID
