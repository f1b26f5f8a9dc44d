/*
 * Declares the SQL Server work the wizard pages ask for. That covers a cancellable login test,
 * listing EDM databases with their portfolios and conversion currencies, and reading an EDM
 * version. The last three members are synchronous, so ChooseCurrencyViewModel wraps them in
 * Task.Run.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using VelroLor.Edm.Model.Config;

namespace VelroLor.Edm.Service
{
    public interface ISqlServerService
    {
        Task<bool> LoginTest(SqlServerAuthModel ssAuthConfig, CancellationToken cancellationToken);
        Task<ObservableCollection<EdmDatabaseModel>> ListEdmDatabases(SqlServerAuthModel ssAuthConfig, EdmVersionConfigModel edmConfig);
        Task<string> GetEdmVersion(SqlServerAuthModel ssAuthConfig, string databaseName, string modelName);
        Task<ObservableCollection<PortfolioItemModel>> ListEdmPortfolios(SqlServerAuthModel ssAuthConfig, EdmDatabaseModel edmDatabase);
        Task<ObservableCollection<EdmCurrencyModel>> ListEdmCurrencyConversion(SqlServerAuthModel ssAuthConfig, EdmCurrencyModel edmCurrencyModel, string modelName);
        string GetModel(SqlServerAuthModel sqlServerAuthItem, string edmName);
        bool IsAIRSettingExist(SqlServerAuthModel sqlServerAuthItem);
        /// <summary>
        /// ChooseCurrencyViewModel passes the CEDE CreateCurrency.sql path here, then calls
        /// IsAIRSettingExist to learn whether the step took effect.
        /// </summary>
        void CreateCurrency(SqlServerAuthModel sqlServerAuthItem, string scriptPath);
    }
}
