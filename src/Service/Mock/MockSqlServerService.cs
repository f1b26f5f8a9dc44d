/*
 * Fake SQL Server service. Most calls wait about one second on a thread-pool task and then return
 * canned data. Special ServerName values from the auth model select alternate results: an empty
 * database list, a null currency result, or currency lists that fail validation and fault the
 * returned task. GetEdmVersion maps the one bad database name, which ListEdmDatabases also lists
 * first, to the older version. The currency lists are static, so every call returns the same
 * instances.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Properties;

namespace VelroLor.Edm.Service.Mock
{
    public class MockSqlServerService : ISqlServerService
    {
        #region fields
        /// <summary>
        /// Read by both ListEdmDatabases, which lists this name with version 9.9, and
        /// GetEdmVersion, which maps this exact name back to 9.9, so the two stay consistent.
        /// </summary>
        private static readonly string _testBadEdmDatabase = "TEST BAD Edm Database";

        /// <summary>
        /// Static, so it is built once at type initialization. Each ConversionDate is the local
        /// date at that moment, not the date of the call. The same collection instance goes to
        /// every caller, so changes made by one caller show up in later results. All factors are
        /// 1.0 and all codes are distinct, so this list passes both checks in
        /// ListEdmCurrencyConversion.
        /// </summary>
        private static readonly ObservableCollection<EdmCurrencyModel> _currencyList =
            new ObservableCollection<EdmCurrencyModel>
            {
                new EdmCurrencyModel("ANG", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("ARS", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("ATS", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("AUD", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("BEF", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("BGN", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("BOB", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("BRL", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("BZD", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("CAD", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("CHF", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("CLF", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("CLP", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("CNY", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("COP", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("CRC", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("CZK", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("DEM", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("DKK", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("EUR", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("FRF", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("GBP", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("GRD", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("GTQ", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("HKD", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("HNL", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("HUF", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("IDR", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("IEP", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("ILS", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("INR", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("ITL", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("JMD", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("JPY", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("KRW", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("LUF", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("MXN", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("MXP", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("MYR", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("NIO", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("NLG", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("NOK", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("NZD", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("PAB", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("PEN", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("PHP", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("PLN", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("PTE", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("RON", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("SEK", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("SGD", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("SVC", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("THB", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("TRL", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("TRY", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("TWD", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("USD", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("VEB", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("VEF", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("VND", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false)
            };

        /// <summary>
        /// Two distinct codes, one with factor 0, so the duplicate check passes and the factor
        /// check throws naming XBAD1.
        /// </summary>
        private static readonly ObservableCollection<EdmCurrencyModel> _invalidXxFactor0ValCurrencyList =
            new ObservableCollection<EdmCurrencyModel>
            {
                new EdmCurrencyModel("XBAD1", 0.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("ARS", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
            };

        /// <summary>
        /// Same shape with factor -1; the &lt;= 0 test catches negatives as well as zero, so the
        /// error names XBAD2.
        /// </summary>
        private static readonly ObservableCollection<EdmCurrencyModel> _invalidXxFactorNeg1ValCurrencyList =
            new ObservableCollection<EdmCurrencyModel>
            {
                new EdmCurrencyModel("XBAD2", -1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("ARS", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
            };

        /// <summary>
        /// USD appears twice, so the duplicate check fires and the factor check is never reached.
        /// </summary>
        private static readonly ObservableCollection<EdmCurrencyModel> _invalidDupCodeCurrencyList =
            new ObservableCollection<EdmCurrencyModel>
            {
                new EdmCurrencyModel("USD", -1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("USD", -1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false),
                new EdmCurrencyModel("ARS", 1.0f, DateTime.Now.ToString("yyyy-MM-dd"), false)

            };
        #endregion


        /// <summary>
        /// Reads neither the auth model nor the token; the task completes with true after about one
        /// second.
        /// </summary>
        public Task<bool> LoginTest(SqlServerAuthModel ssAuthConfig, CancellationToken cancellationToken)
        {
            // Task.Run moves the delay onto the thread pool, so the caller gets an unfinished task
            // back immediately.
            return Task.Run(async () =>
            {
                await Task.Delay(1000);
                return true;
            });
        }
        public Task<ObservableCollection<EdmDatabaseModel>> ListEdmDatabases(SqlServerAuthModel ssAuthConfig,
            EdmVersionConfigModel edmConfig)
        {
            return Task.Run(async () =>
            {
                await Task.Delay(1000);
                var edmList = new ObservableCollection<EdmDatabaseModel>();
                // An exact match on "noedmlist" returns the empty list; any other server name gets
                // the full set.
                if (ssAuthConfig.ServerName == "noedmlist")
                {
                    return edmList;
                }

                // The bad entry goes first with version 9.9 and no EdmVersionConfig lookup. One
                // hundred databases named 0 to 99 at version 13.0 follow, for 101 entries in
                // total.
                var edm = new EdmDatabaseModel() { EdmName = _testBadEdmDatabase, EdmVersion = "9.9" };
                edmList.Add(edm);
                for (var i = 0; i < 100; ++i)
                {
                    edm = new EdmDatabaseModel() { EdmName = $"Edm Database {i}", EdmVersion = "13.0" };
                    // edmConfig must be non-null here, or the lookup throws inside the task and
                    // the returned task faults.
                    edm.EdmVersionConfig = edmConfig.FindConfigForVersion(edm.EdmVersion, "EDM");
                    edmList.Add(edm);
                }
                return edmList;
            });
        }
        /// <summary>
        /// Only the exact bad-database name gives 9.9; any other name, including null, gives 13.0.
        /// The auth model and modelName are not read.
        /// </summary>
        public Task<string> GetEdmVersion(SqlServerAuthModel ssAuthConfig, string databaseName, string modelName)
        {
            return Task.Run(async () =>
            {
                await Task.Delay(1000);
                return databaseName == _testBadEdmDatabase ? "9.9" : "13.0";
            });
        }
        /// <summary>
        /// Ignores both arguments and returns 100 portfolios, named and identified 0 to 99; for
        /// example, index 5 gives name "PortfolioName 5" and id "5".
        /// </summary>
        public Task<ObservableCollection<PortfolioItemModel>> ListEdmPortfolios(SqlServerAuthModel ssAuthConfig,
            EdmDatabaseModel edmDatabase)
        {
            return Task.Run(async () =>
            {
                await Task.Delay(1000);
                var portfolioList = new ObservableCollection<PortfolioItemModel>();
                for (var i = 0; i < 100; ++i)
                {
                    portfolioList.Add(new PortfolioItemModel()
                    {
                        PortfolioName = $"PortfolioName {i}",
                        PortfolioId = i.ToString()
                    });
                }

                return portfolioList;
            });
        }
        /// <summary>
        /// Picks a list by exact server name, validates it, and returns it. A validation failure
        /// throws inside Task.Run, so the caller sees InvalidOperationException only when awaiting
        /// the faulted task. The edmCurrencyModel and modelName arguments are not read.
        /// </summary>
        public Task<ObservableCollection<EdmCurrencyModel>> ListEdmCurrencyConversion(
            SqlServerAuthModel ssAuthConfig, EdmCurrencyModel edmCurrencyModel, string modelName)
        {
            return Task.Run(async () =>
            {
                await Task.Delay(1000);
                var currencyList = new ObservableCollection<EdmCurrencyModel>();

                if (ssAuthConfig.ServerName == "nocurrencytable")
                {
                    // "nocurrencytable" returns null rather than an empty list, so callers must
                    // null-check the result.
                    return null;
                }
                // The string comparisons are exact and case-sensitive; a server name that differs
                // only in case falls through to the valid list.
                if (ssAuthConfig.ServerName == "invalidcurrencydupecodetable")
                {
                    currencyList = _invalidDupCodeCurrencyList;
                }
                else if (ssAuthConfig.ServerName == "invalidcurrencyxxfactor0valuetable")
                {
                    currencyList = _invalidXxFactor0ValCurrencyList;
                }
                else if (ssAuthConfig.ServerName == "invalidcurrencyxxfactorneg1table")
                {
                    currencyList = _invalidXxFactorNeg1ValCurrencyList;
                }
                else
                {
                    // Any other server name gets the shared 60-entry valid list.
                    currencyList = _currencyList;
                }

                // check for duplicate currency codes
                if (currencyList.GroupBy(x => new { CountryCurrencyName = x.CountryCurrencyName })
                        .Any(e => e.Count() > 1))
                {
                    var dupeList = currencyList.Where(i => i.ConversionFactor <= 0)
                        .Select(j => j.CountryCurrencyName).ToList();
                    // The duplicate test groups by an anonymous type, which compares by value, so
                    // entries with equal code strings share a group. Because this check runs
                    // first, a list that fails both tests reports only the duplicate error.
                    throw new InvalidOperationException(string.Format(Resources.ErrorDupCurrCode, string.Join(",", dupeList)));
                }
                // check for invalid conversion factors
                else if (currencyList.Select(x => x.ConversionFactor <= 0).Any(e => e))
                {
                    // Collects every code whose factor is zero or below; for example, the neg1
                    // list yields "XBAD2", and ARS at 1.0 is left out.
                    var invalidXXList = currencyList.Where(i => i.ConversionFactor <= 0)
                        .Select(j => j.CountryCurrencyName).ToList();
                    // The resource string is formatted with the comma-joined codes, so several bad
                    // codes would read like "A,B".
                    throw new InvalidOperationException(string.Format(Resources.ErrorInvalidXxFactor, string.Join(",", invalidXXList)));
                }
                // Returns the shared static collection itself, so any change a caller makes
                // persists for later calls.
                return currencyList;
            });
        }
        /// <summary>
        /// Always reports "EDM", whatever the arguments.
        /// </summary>
        public string GetModel(SqlServerAuthModel sqlServerAuthItem, string edmName)
        {
            return "EDM";
        }
        /// <summary>
        /// Does nothing: no script is read or run and no error is raised.
        /// </summary>
        public void CreateCurrency(SqlServerAuthModel sqlServerAuthItem, string scriptPath)
        {
        }
        /// <summary>
        /// Always reports that the setting exists, without reading the auth model.
        /// </summary>
        public bool IsAIRSettingExist(SqlServerAuthModel sqlServerAuthItem)
        {
            return true;
        }
    }
}
