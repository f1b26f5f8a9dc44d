/*
 * Reads SQL Server metadata for EDM and CEDE databases: whether a login works, which databases
 * exist, which model a database follows, its schema version, its portfolios and its currency
 * rates. It can also run a currency setup script. Most queries go through RunQuery, which opens a
 * new connection for each call, can switch to a named database, and fills a DataTable, so no
 * connection is shared between methods. GetModel returns the strings "EDM" or "CEDE", and the
 * other methods compare against the same strings to pick the tables they read.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelroLor.Edm.Model.Config;

namespace VelroLor.Edm.Service.Real
{
    public class SqlServerService : ISqlServerService
    {
        /// <summary>
        /// Opening the connection is the test itself: if Open throws, the task faults, and
        /// otherwise the result is the state read right after Open. Cancellation calls Abort on the
        /// worker thread running this lambda, and passing the token to StartNew stops the work from
        /// starting if the token is already cancelled.
        /// </summary>
        public Task<bool> LoginTest(SqlServerAuthModel ssAuthConfig, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() =>
            {
                using (cancellationToken.Register(Thread.CurrentThread.Abort))
                {
                    using (var conn = new SqlConnection(ssAuthConfig.SqlServerConnectionString))
                    {
                        conn.Open();
                        return conn.State == ConnectionState.Open;
                    }
                }
            }, cancellationToken);
        }

        public Task<ObservableCollection<EdmDatabaseModel>> ListEdmDatabases(SqlServerAuthModel ssAuthConfig, EdmVersionConfigModel edmConfig)
        {
            return Task.Run(() =>
            {
                var edmList = new ObservableCollection<EdmDatabaseModel>();
                // sys.databases is queried with no filter, so system databases are listed too. The
                // names are then sorted by EdmName.
                foreach (DataRow row in RunQuery(ssAuthConfig.SqlServerConnectionString, "SELECT name FROM sys.databases").Rows)
                {
                    var item = new EdmDatabaseModel();

                    item.EdmName = row["name"] as string;
                    edmList.Add(item);
                }

                return new ObservableCollection<EdmDatabaseModel>(edmList.OrderBy(a => a.EdmName));
            });

        }

        public Task<string> GetEdmVersion(SqlServerAuthModel ssAuthConfig, string databaseName, string modelName)
        {
            return Task.Run(() => DoGetEdmVersion(ssAuthConfig.SqlServerConnectionString, databaseName, modelName));
        }

        public Task<ObservableCollection<PortfolioItemModel>> ListEdmPortfolios(SqlServerAuthModel ssAuthConfig, EdmDatabaseModel edmDatabase)
        {

            return Task.Run(() =>
            {
                var portfolioList = new ObservableCollection<PortfolioItemModel>();


                // Only these two model names are handled, so any other ModelName gives an empty
                // list.
                if (edmDatabase.ModelName.Equals("EDM"))
                {
                    foreach (DataRow row in RunQuery(ssAuthConfig.SqlServerConnectionString, "SELECT PORTINFOID, PORTNAME FROM portinfo", edmDatabase.EdmName).Rows)
                    {
                        var item = new PortfolioItemModel();

                        item.PortfolioName = row["PORTNAME"].ToString();
                        // Both columns go through ToString, so PortfolioId holds the text of
                        // PORTINFOID or ExposureSetSID whatever the column type is.
                        item.PortfolioId = row["PORTINFOID"].ToString();
                        portfolioList.Add(item);
                    }
                }


                else if (edmDatabase.ModelName.Equals("CEDE"))
                {
                    foreach (DataRow row in RunQuery(ssAuthConfig.SqlServerConnectionString, "SELECT ExposureSetSID, ExposureSetName FROM tExposureSet", edmDatabase.EdmName).Rows)
                    {
                        var item = new PortfolioItemModel();

                        item.PortfolioName = row["ExposureSetName"].ToString();
                        item.PortfolioId = row["ExposureSetSID"].ToString();
                        portfolioList.Add(item);
                    }
                }
                return new ObservableCollection<PortfolioItemModel>(portfolioList.OrderBy(a => a.PortfolioName));
            });
        }


        private string DoGetEdmVersion(string connectionString, string databaseName, string modelName)
        {
            // Any model other than "CEDE", including "EDM" or an empty string, reads the DBSCHEMA
            // attribute.
            string query = modelName == "CEDE" ? "SELECT version FROM tDBVersion" : "SELECT Value FROM DBAttribute WHERE Attribute = 'DBSCHEMA'";

            // Only the first column of the first row is used. An empty result throws from Rows[0],
            // and a value that is not a string becomes null through the as cast.
            return RunQuery(connectionString, query, databaseName).Rows[0][0] as string;
        }


        public Task<ObservableCollection<EdmCurrencyModel>> ListEdmCurrencyConversion(SqlServerAuthModel ssAuthConfig, EdmCurrencyModel edmCurrencyModel, string modelName)
        {
            return Task.Run(() =>
            {
                var currencyList = new ObservableCollection<EdmCurrencyModel>();
                try
                {
                    DataTable edmTable = new DataTable();

                    // EDM rates come from currfx in RMS_USERCONFIG, and CEDE rates come from rate
                    // set 1 in AIRUserSetting. For any other model the table stays empty, both
                    // checks pass, and an empty list is returned.
                    if (modelName.Equals("EDM"))
                    {
                        edmTable = RunQuery(ssAuthConfig.SqlServerConnectionString, "SELECT * FROM [RMS_USERCONFIG].[dbo].[currfx]", "RMS_USERCONFIG");
                    }
                    else if (modelName.Equals("CEDE"))
                    {
                        edmTable = RunQuery(ssAuthConfig.SqlServerConnectionString, "SELECT * FROM [AIRUserSetting].[dbo].[tCurrencyExchangeRateSetConversion]  WHERE [AIRUserSetting].[dbo].[tCurrencyExchangeRateSetConversion].[CurrencyExchangeRateSetSID] = 1", "AIRUserSetting");
                    }

                    foreach (DataRow row in edmTable.Rows)
                    {
                        var item = new EdmCurrencyModel();

                        // Column names depend on the model: EDM uses CODE, XFACTOR and XDATE, and
                        // CEDE uses CurrencyCode and ExchangeRate with no date. float.Parse uses
                        // the current culture, and a FormatException is not caught here, so it
                        // faults the task.
                        item.CountryCurrencyName = modelName.Equals("EDM") ? row["CODE"].ToString() : modelName.Equals("CEDE") ? row["CurrencyCode"].ToString() : string.Empty;
                        item.ConversionFactor = modelName.Equals("EDM") ? float.Parse(row["XFACTOR"].ToString()) : modelName.Equals("CEDE") ? float.Parse(row["ExchangeRate"].ToString()) : 1;
                        item.ConversionDate = modelName.Equals("EDM") ? row["XDATE"].ToString() : modelName.Equals("CEDE") ? string.Empty : string.Empty;
                        item.IsEdmConversion = true;

                        currencyList.Add(item);
                    }
                    // Any duplicated currency code rejects the whole list. For the codes USD, EUR,
                    // USD the grouping yields USD, and the message lists each duplicated code
                    // joined by commas.
                    if (currencyList.GroupBy(x => new { x.CountryCurrencyName }).Any(e => e.Count() > 1))
                    {
                        var result = currencyList.GroupBy(x => x.CountryCurrencyName)
                        .Where(group => group.Count() > 1)
                        .Select(j => j.Key)
                        .ToList();

                        throw new InvalidOperationException(string.Format(Properties.Resources.ErrorDupCurrCode, string.Join(",", result)));
                    }

                    // A zero or negative factor also rejects the list and names every offending
                    // currency. This check runs only after the duplicate check has passed.
                    if (currencyList.Select(x => x.ConversionFactor <= 0).Any(e => e == true))
                    {
                        var result = currencyList.Where(i => i.ConversionFactor <= 0).Select(j => j.CountryCurrencyName).ToList();

                        throw new InvalidOperationException(string.Format(Properties.Resources.ErrorInvalidXxFactor, string.Join(",", result)));
                    }

                    return new ObservableCollection<EdmCurrencyModel>(currencyList.OrderBy(a => a.CountryCurrencyName));
                }
                catch (SqlException)
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// The connection is disposed after the fill, so the returned DataTable is detached from
        /// it. When databaseName is null or whitespace, the query runs against the connection
        /// string's default database, and parameters are added only when some are supplied.
        /// </summary>
        protected DataTable RunQuery(string connectionString,
                                     string query,
                                     string databaseName = null,
                                     SqlParameter[] values = null)
        {
            var tbl = new DataTable();
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                if (!string.IsNullOrWhiteSpace(databaseName))
                {
                    // Switch Db.
                    conn.ChangeDatabase(databaseName);
                }
                using (var cmd = new SqlCommand(query, conn))
                {
                    if (values != null)
                        cmd.Parameters.AddRange(values);
                    using (var da = new SqlDataAdapter(cmd))
                        da.Fill(tbl);
                }
            }
            return tbl;
        }

        /// <summary>
        /// Identifies if the connection is to a CEDE model or an Analytic (EDM) model
        /// </summary>
        /// <param name="sqlServerAuthItem"></param>
        /// <param name="edmName"></param>
        /// <returns></returns>
        public String GetModel(SqlServerAuthModel sqlServerAuthItem, String edmName)
        {
            //First, let's see if this is an EDM
            DataTable edmDataTable = RunQuery(sqlServerAuthItem.SqlServerConnectionString, "SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = 'DBAttribute'", edmName);

            // DBAttribute is checked first, so a database that has both marker tables is reported
            // as EDM.
            if (edmDataTable.Rows.Count > 0)
            {
                return "EDM";
            }

            //Next, check if this is CEDE
            DataTable cedeDataTable = RunQuery(sqlServerAuthItem.SqlServerConnectionString, "SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = 'tDBVersion'", edmName);

            if (cedeDataTable.Rows.Count > 0)
            {
                return "CEDE";
            }

            // No marker table was found. DoGetEdmVersion treats this empty string like EDM,
            // because only "CEDE" changes its query.
            return string.Empty;
        }

        /// IsAIRSettingExist  use to check the AirUserSetting DB is exist or not in the login server
        /// If AirUserSetting DB is not exist return false else return true
        #region added for CEDE functionality
        public Boolean IsAIRSettingExist(SqlServerAuthModel sqlServerAuthItem)
        {
            // This runs against the connection's default database. A returned row means a database
            // with that name exists on the server.
            DataTable adt = RunQuery(sqlServerAuthItem.SqlServerConnectionString, "SELECT 1 FROM SYS.Databases WHERE name='AIRUserSetting'");

            if (adt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// CreateCurrency  used to create the Currency from the script by reading the sql script passing the path

        public void CreateCurrency(SqlServerAuthModel sqlServerAuthItem, string scriptPath)
        {
            // Read in all the text
            try
            {
                // The whole file is sent as a single command text. Any exception from reading or
                // executing it is caught and discarded below, so the method returns normally
                // either way.
                string sqlCommandText = File.ReadAllText(scriptPath);

                using (SqlConnection sqlConn = new SqlConnection(sqlServerAuthItem.SqlServerConnectionString))
                {
                    //execute query to create custom currency
                    sqlConn.Open();
                    using (SqlCommand scriptExecCmd = new SqlCommand(sqlCommandText, sqlConn))
                    {
                        scriptExecCmd.ExecuteNonQuery();

                    }
                    sqlConn.Close();
                }
            }
            catch (Exception)
            {

            }

        }
        #endregion
    }
}
