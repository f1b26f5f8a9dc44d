-- The number of special conditions (policy conditions) of the policies in one portfolio; the export extracts
-- special conditions for the portfolio when it is above 0. Parameter: @PortfolioId (portinfo.PORTINFOID as text).
SELECT COUNT(*) AS NumberOfSc
FROM policyconditions AS c
JOIN policy AS p ON p.POLICYID = c.POLICYID
JOIN portacct AS pa ON pa.ACCGRPID = p.ACCGRPID
WHERE pa.PORTINFOID = @PortfolioId
