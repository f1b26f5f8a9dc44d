-- Run once before an EDM export (ExportService.CreateCurrencyFunction, ExecuteNonQuery, any failure ignored).
-- The export SQL converts amounts itself by joining [RMS_USERCONFIG].[dbo].[currfx], so nothing needs creating:
-- this only reads the currency table, which checks that it can be reached, and changes nothing.
SELECT COUNT(*) FROM [RMS_USERCONFIG].[dbo].[currfx]
