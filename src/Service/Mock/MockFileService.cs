/*
 * Supplies fixed in-memory configurations instead of reading files, each after a simulated
 * one-second delay, and ignores every filename it is given. LoadApplicationData awaits the three
 * loaders one after another, so it takes about three seconds and fills the passed model in place.
 * The app config holds one organization auth entry and several trusted SQL Server entries whose
 * server names mark separate test cases. The save methods only wait and write nothing.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using VelroLor.Edm.Helpers;
using VelroLor.Edm.Model.Config;

namespace VelroLor.Edm.Service.Mock
{
    /// <summary>
    /// Mock service that allows behaviors to be easily defined for testing purposes
    /// </summary>
    public class MockFileService : IFileService
    {
        public Task LoadApplicationData(ApplicationDataModel model)
        {
            // The lambda returns the model, but the declared return type is plain Task, so callers
            // see only completion; the filled data stays reachable through their own model
            // reference.
            return Task.Run(async () =>
                {

                    // Order is AppConfig, then EdmConfig, then ExportConfig; each load starts only
                    // after the previous delay has finished.
                    model.AppConfig = await LoadAppConfig(model.AppConfigFilename);
                    model.EdmConfig = await LoadEdmVersionConfig(model.EdmConfigFilename);
                    model.ExportConfig = await LoadExportConfig(model.ExportConfigFilename);

                    return model;
                });
        }

        public Task<AppConfigModel> LoadAppConfig(string filename)
        {
            return Task.Run(
                async () =>
                {
                    //Simulate slow call
                    await Task.Delay(1000);

                    // A new model is built on every call, so separate loads never share instances.
                    var appConfig = new AppConfigModel
                    {
                        VelroLorAuthItems = new VelroLorAuthListModel()
                    };

                    // The auth list starts empty here and then gets exactly one organization
                    // entry.
                    appConfig.VelroLorAuthItems.Items.Add(new VelroLorAuthModel()
                    {
                        OrganizationUrl = "https://organization.example",
                        OrganizationApiKey = "555",
                        OrganizationSecretKey = "333",
                        UserApiKey = "111"
                    });

                    //This is done for SQL server tests
                    appConfig.SqlServerAuthItems = new SqlServerAuthListModel();
                    // Six entries follow, all with trusted auth and differing only by server name;
                    // the comment above ties them to SQL Server tests, so changing a name changes
                    // which case it represents.
                    appConfig.SqlServerAuthItems.Items.Add(new SqlServerAuthModel()
                    {
                        ServerName = "someserver",
                        AuthType = SqlServerAuthModel.AUTH_TRUSTED
                    });

                    appConfig.SqlServerAuthItems.Items.Add(new SqlServerAuthModel
                    {
                        ServerName = "noedmlist",
                        AuthType = SqlServerAuthModel.AUTH_TRUSTED
                    });

                    appConfig.SqlServerAuthItems.Items.Add(new SqlServerAuthModel()
                    {
                        ServerName = "nocurrencytable",
                        AuthType = SqlServerAuthModel.AUTH_TRUSTED
                    });

                    appConfig.SqlServerAuthItems.Items.Add(new SqlServerAuthModel()
                    {
                        ServerName = "invalidcurrencyxxfactor0valuetable",
                        AuthType = SqlServerAuthModel.AUTH_TRUSTED
                    });

                    appConfig.SqlServerAuthItems.Items.Add(new SqlServerAuthModel()
                    {
                        ServerName = "invalidcurrencyxxfactorneg1table",
                        AuthType = SqlServerAuthModel.AUTH_TRUSTED
                    });

                    appConfig.SqlServerAuthItems.Items.Add(new SqlServerAuthModel()
                    {
                        ServerName = "invalidcurrencydupecodetable",
                        AuthType = SqlServerAuthModel.AUTH_TRUSTED
                    });

                    return appConfig;
                });
        }

        public Task<ExportConfigModel> LoadExportConfig(string filename)
        {
            return Task.Run(
                async () =>
                {
                    //Simulate slow call
                    await Task.Delay(1000);

                    // Returns a default-constructed export config, so its contents are whatever
                    // the model's constructor sets.
                    return new ExportConfigModel();
                });
        }

        public Task<EdmVersionConfigModel> LoadEdmVersionConfig(string filename)
        {
            return Task.Run(
                async () =>
                {
                    //Simulate slow call
                    await Task.Delay(1000);

                    var edmVersionConfig = new EdmVersionConfigModel();

                    // Adds one EDM version entry; read as a regular expression, its pattern is 13,
                    // a literal dot, then zero or more digits, so text such as 13.7 or plain 13.
                    // fits it.
                    edmVersionConfig.EdmVersions.Add(new EdmVersionItemModel()
                        {
                            ValidVersions = new ObservableCollection<string>() {@"13\.[0-9]*"}
                        });

                    return edmVersionConfig;
                });
        }

        /// <summary>
        /// Writes nothing and ignores both arguments; the task only completes after about one
        /// second.
        /// </summary>
        public Task SaveAppConfig(string filename, AppConfigModel model)
        {
            return Task.Run(async () =>
                {
                    //Pause for the cause
                    await Task.Delay(1000);
                });
        }

        public Task SaveExportConfig(string filename, ExportConfigModel model)
        {
            return Task.Run(async () =>
            {
                //Pause for the cause
                await Task.Delay(1000);
            });
        }

    }
}
