-- EDM policies of one portfolio, one row per policy.
-- Parameters: @PortfolioId (portinfo.PORTINFOID as text), @CurrencyTo (currency code), @IsCurrencyConvert (bit).
-- With @IsCurrencyConvert = 1, the amounts (also those of the special conditions) are converted from the policy's
-- POLICYCUR to @CurrencyTo with RMS_USERCONFIG's currfx (XFACTOR = units per 1 USD): amount * XFACTOR(@CurrencyTo) / XFACTOR(POLICYCUR).
-- Velrolor_Special_Conditions: the policy's special conditions as "name|type|limit|deductible|parentname{}...".
SELECT
    p.POLICYID AS Policy_ID,
    p.POLICYNUM AS PolicyNumber,
    a.ACCGRPNUM AS AccountNumber,
    a.ACCGRPNAME AS AccountName,
    p.LOBNAME AS LineOfBusiness,
    p.INCEPTDATE AS InceptionDate,
    p.EXPIREDATE AS ExpirationDate,
    IIF(@IsCurrencyConvert = 1, @CurrencyTo, p.POLICYCUR) AS Currency,
    IIF(@IsCurrencyConvert = 1, ROUND(CAST(p.BLANLIMAMT AS FLOAT) * fxTo.XFACTOR / fxFrom.XFACTOR, 2), CAST(p.BLANLIMAMT AS FLOAT)) AS PolicyLimit,
    IIF(@IsCurrencyConvert = 1, ROUND(CAST(p.BLANDEDAMT AS FLOAT) * fxTo.XFACTOR / fxFrom.XFACTOR, 2), CAST(p.BLANDEDAMT AS FLOAT)) AS Deductible,
    IIF(@IsCurrencyConvert = 1, ROUND(CAST(p.BLANPREAMT AS FLOAT) * fxTo.XFACTOR / fxFrom.XFACTOR, 2), CAST(p.BLANPREAMT AS FLOAT)) AS Premium,
    COALESCE((SELECT STRING_AGG(CONCAT(c.CONDITIONNAME, '|', c.CONDITIONTYPE, '|',
                  CAST(IIF(@IsCurrencyConvert = 1, ROUND(CAST(c.CONDLIMIT AS FLOAT) * cto.XFACTOR / cfrom.XFACTOR, 2), CAST(c.CONDLIMIT AS FLOAT)) AS DECIMAL(18, 2)), '|',
                  CAST(IIF(@IsCurrencyConvert = 1, ROUND(CAST(c.CONDDED AS FLOAT) * cto.XFACTOR / cfrom.XFACTOR, 2), CAST(c.CONDDED AS FLOAT)) AS DECIMAL(18, 2)), '|',
                  parent.CONDITIONNAME), '{}')
              FROM policyconditions AS c
              JOIN policy AS cp ON cp.POLICYID = c.POLICYID
              LEFT JOIN policyconditions AS parent ON parent.POLICYCONDITIONID = c.PARENTID
              LEFT JOIN [RMS_USERCONFIG].[dbo].[currfx] AS cfrom ON cfrom.CODE = cp.POLICYCUR
              LEFT JOIN [RMS_USERCONFIG].[dbo].[currfx] AS cto ON cto.CODE = @CurrencyTo
              WHERE c.POLICYID = p.POLICYID), '') AS Velrolor_Special_Conditions,
    (SELECT COUNT(*) FROM policyconditions AS c WHERE c.POLICYID = p.POLICYID) AS Velrolor_Special_Conditions_Count
FROM portacct AS pa
JOIN accgrp AS a ON a.ACCGRPID = pa.ACCGRPID
JOIN policy AS p ON p.ACCGRPID = pa.ACCGRPID
LEFT JOIN [RMS_USERCONFIG].[dbo].[currfx] AS fxFrom ON fxFrom.CODE = p.POLICYCUR
LEFT JOIN [RMS_USERCONFIG].[dbo].[currfx] AS fxTo ON fxTo.CODE = @CurrencyTo
WHERE pa.PORTINFOID = @PortfolioId
ORDER BY p.POLICYID
