-- EDM locations of one portfolio, one row per location.
-- Parameters: @PortfolioId (portinfo.PORTINFOID as text), @CurrencyTo (currency code), @IsCurrencyConvert (bit).
-- With @IsCurrencyConvert = 1, TIV is converted from the location's CURRENCY to @CurrencyTo with
-- RMS_USERCONFIG's currfx (XFACTOR = units per 1 USD): amount * XFACTOR(@CurrencyTo) / XFACTOR(CURRENCY).
-- Construction holds the construction code here; the translator EDM/Translate/Construction.xml replaces it with the name.
-- Velrolor_Special_Conditions: the location's special conditions as "name|policynum{}name|policynum".
SELECT
    l.LOCID AS Location_ID,
    l.LOCNUM AS LocationNumber,
    l.LOCNAME AS LocationName,
    a.ACCGRPNUM AS AccountNumber,
    l.CITY AS City,
    l.STATECODE AS State,
    l.POSTALCODE AS PostalCode,
    l.CNTRYCODE AS CountryFips,
    l.LATITUDE AS Latitude,
    l.LONGITUDE AS Longitude,
    l.BLDGCLASS AS ConstructionCode,
    l.BLDGCLASS AS Construction,
    l.OCCTYPE AS OccupancyCode,
    l.YEARBUILT AS YearBuilt,
    IIF(@IsCurrencyConvert = 1, @CurrencyTo, l.CURRENCY) AS Currency,
    IIF(@IsCurrencyConvert = 1,
        ROUND(COALESCE(cv.TotalValue, 0) * fxTo.XFACTOR / fxFrom.XFACTOR, 2),
        COALESCE(cv.TotalValue, 0)) AS TIV,
    COALESCE((SELECT STRING_AGG(CONCAT(c.CONDITIONNAME, '|', p.POLICYNUM), '{}')
              FROM condcriteria AS cc
              JOIN policyconditions AS c ON c.POLICYCONDITIONID = cc.POLICYCONDITIONID
              JOIN policy AS p ON p.POLICYID = c.POLICYID
              WHERE cc.LOCID = l.LOCID), '') AS Velrolor_Special_Conditions,
    (SELECT COUNT(*) FROM condcriteria AS cc WHERE cc.LOCID = l.LOCID) AS Velrolor_Special_Conditions_Count
FROM portacct AS pa
JOIN accgrp AS a ON a.ACCGRPID = pa.ACCGRPID
JOIN loc AS l ON l.ACCGRPID = pa.ACCGRPID
LEFT JOIN (SELECT LOCID, SUM(CAST(VALUEAMT AS FLOAT)) AS TotalValue FROM loccvg GROUP BY LOCID) AS cv ON cv.LOCID = l.LOCID
LEFT JOIN [RMS_USERCONFIG].[dbo].[currfx] AS fxFrom ON fxFrom.CODE = l.CURRENCY
LEFT JOIN [RMS_USERCONFIG].[dbo].[currfx] AS fxTo ON fxTo.CODE = @CurrencyTo
WHERE pa.PORTINFOID = @PortfolioId
ORDER BY l.LOCID
