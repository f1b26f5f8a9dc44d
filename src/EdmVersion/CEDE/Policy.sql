-- CEDE contracts (policies) of one exposure set, one row per contract.
-- Parameters: @ExposureSetSID (tExposureSet.ExposureSetSID as text), @TagCurrency (currency code), @IsCurrencyCon ('1' or '0').
-- With @IsCurrencyCon = '1', the amounts (also those of the special conditions) are converted from the contract's Currency
-- to @TagCurrency with AIRUserSetting's tCurrencyExchangeRateSetConversion, rate set 1 (ExchangeRate = units per 1 USD):
-- amount * rate(@TagCurrency) / rate(Currency).
-- Velrolor_Special_Conditions: the contract's special conditions as "name|type|limit|deductible|parentname{}...".
SELECT
    c.ContractSID AS Policy_ID,
    c.ContractID AS PolicyNumber,
    c.InsuredName AS InsuredName,
    c.LineOfBusiness AS LineOfBusiness,
    c.InceptionDate AS InceptionDate,
    c.ExpirationDate AS ExpirationDate,
    IIF(@IsCurrencyCon = '1', @TagCurrency, c.Currency) AS Currency,
    IIF(@IsCurrencyCon = '1', ROUND(CAST(c.OccLimit AS FLOAT) * fxTo.ExchangeRate / fxFrom.ExchangeRate, 2), CAST(c.OccLimit AS FLOAT)) AS PolicyLimit,
    IIF(@IsCurrencyCon = '1', ROUND(CAST(c.OccAttachment AS FLOAT) * fxTo.ExchangeRate / fxFrom.ExchangeRate, 2), CAST(c.OccAttachment AS FLOAT)) AS Deductible,
    COALESCE((SELECT STRING_AGG(CONCAT(lc.LayerConditionName, '|', lc.ConditionType, '|',
                  CAST(IIF(@IsCurrencyCon = '1', ROUND(CAST(lc.CondLimit AS FLOAT) * cto.ExchangeRate / cfrom.ExchangeRate, 2), CAST(lc.CondLimit AS FLOAT)) AS DECIMAL(18, 2)), '|',
                  CAST(IIF(@IsCurrencyCon = '1', ROUND(CAST(lc.CondDeductible AS FLOAT) * cto.ExchangeRate / cfrom.ExchangeRate, 2), CAST(lc.CondDeductible AS FLOAT)) AS DECIMAL(18, 2)), '|',
                  parent.LayerConditionName), '{}')
              FROM tLayerCondition AS lc
              JOIN tContract AS lcc ON lcc.ContractSID = lc.ContractSID
              LEFT JOIN tLayerCondition AS parent ON parent.LayerConditionSID = lc.ParentConditionSID
              LEFT JOIN [AIRUserSetting].[dbo].[tCurrencyExchangeRateSetConversion] AS cfrom
                  ON cfrom.CurrencyCode = lcc.Currency AND cfrom.CurrencyExchangeRateSetSID = 1
              LEFT JOIN [AIRUserSetting].[dbo].[tCurrencyExchangeRateSetConversion] AS cto
                  ON cto.CurrencyCode = @TagCurrency AND cto.CurrencyExchangeRateSetSID = 1
              WHERE lc.ContractSID = c.ContractSID), '') AS Velrolor_Special_Conditions,
    (SELECT COUNT(*) FROM tLayerCondition AS lc WHERE lc.ContractSID = c.ContractSID) AS Velrolor_Special_Conditions_Count
FROM tContract AS c
LEFT JOIN [AIRUserSetting].[dbo].[tCurrencyExchangeRateSetConversion] AS fxFrom
    ON fxFrom.CurrencyCode = c.Currency AND fxFrom.CurrencyExchangeRateSetSID = 1
LEFT JOIN [AIRUserSetting].[dbo].[tCurrencyExchangeRateSetConversion] AS fxTo
    ON fxTo.CurrencyCode = @TagCurrency AND fxTo.CurrencyExchangeRateSetSID = 1
WHERE c.ExposureSetSID = @ExposureSetSID
ORDER BY c.ContractSID
