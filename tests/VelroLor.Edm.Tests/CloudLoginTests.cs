/*
 * Exercises the logins page after app.Start by replacing the first list item with app.CloudLogin()
 * and selecting it before running commands. Validation outcomes are read from the next message
 * that WaitForMessage returns. The enabled state of the page's commands and of the main Next
 * button is checked as keys and items change.
 */
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Tests.Support;
using Xunit;

namespace VelroLor.Edm.Tests
{
    /// <summary>
    /// Job 2: the cloud logins page against the cloud stand-in's sample organisation.
    /// </summary>
    public class CloudLoginTests
    {
        [Fact]
        public void ValidateWithTheSampleOrganisationIsRefusedByTheLicence()
        {
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await app.Start();
                    var page = app.Locator.VelroLorAuthList;
                    // Replacing Items[0] does not select it; SelectFirst makes the new login the
                    // selected one that Validate acts on.
                    page.Model.Items[0] = app.CloudLogin();
                    page.Model.SelectFirst();

                    page.ValidateSelectedCommand.Execute(null);
                    var shown = await app.WaitForMessage();

                    // A login whose organisation ends up with IsPelEnabled false is reported with
                    // the bridge-not-enabled error under the auth error title, not with the
                    // login-failed error.
                    Assert.Equal(Resources.ErrorSkBridgeNotEnabled, shown.Message);
                    Assert.Equal(Resources.TitleSkAuthError, shown.Title);
                    Assert.False(page.Model.SelectedItem.Organization.IsPelEnabled);
                });
            }
        }

        [Fact]
        public void ValidateWithAWrongKeyShowsTheLoginFailure()
        {
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await app.Start();
                    var page = app.Locator.VelroLorAuthList;
                    var login = app.CloudLogin();
                    login.OrganizationApiKey = "wrong-key";
                    page.Model.Items[0] = login;
                    page.Model.SelectFirst();

                    page.ValidateSelectedCommand.Execute(null);
                    var shown = await app.WaitForMessage();

                    // The login-failed text is formatted with an empty detail so only its prefix
                    // is compared. The server's detail is only checked to contain "refused".
                    Assert.StartsWith(string.Format(Resources.ErrorSkLoginFailed, login.OrganizationUrl, ""), shown.Message);
                    Assert.Contains("refused", shown.Message);
                });
            }
        }

        [Fact]
        public void NextStaysDisabledWhileAKeyIsBlank()
        {
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await app.Start();
                    var page = app.Locator.VelroLorAuthList;
                    var login = app.CloudLogin();
                    // A whitespace-only secret key counts as blank, so Next and Validate both stay
                    // disabled. Setting a real key enables Next when CanExecute is next asked.
                    login.OrganizationSecretKey = " ";
                    page.Model.Items[0] = login;
                    page.Model.SelectFirst();

                    Assert.False(app.Locator.Main.NextPageCommand.CanExecute(null));
                    Assert.False(page.ValidateSelectedCommand.CanExecute(null));
                    login.OrganizationSecretKey = "sample-org-secret-key";
                    Assert.True(app.Locator.Main.NextPageCommand.CanExecute(null));
                });
            }
        }

        [Fact]
        public void AddAndDeleteKeepOneSelectedLogin()
        {
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await app.Start();
                    var page = app.Locator.VelroLorAuthList;
                    var items = page.Model.Items;
                    // The page starts with exactly one login, and Add stays disabled until the
                    // selected login has a URL.
                    Assert.Single(items);
                    Assert.False(page.AddItemCommand.CanExecute(null));

                    page.Model.SelectedItem.OrganizationUrl = "https://first.example";
                    Assert.True(page.AddItemCommand.CanExecute(null));
                    // Add appends a login and selects it, and SelectedItemModel follows the
                    // selection so the editor shows the new login.
                    page.AddItemCommand.Execute(null);
                    Assert.Equal(2, items.Count);
                    Assert.Same(items[1], page.Model.SelectedItem);
                    Assert.Same(items[1], page.SelectedItemModel.Model);

                    // Deleting the selected second login moves the selection back to the first.
                    page.DeleteItemCommand.Execute(null);
                    Assert.Same(items[0], page.Model.SelectedItem);
                    // Deleting the only remaining login does not empty the list: one login with a
                    // null URL is left, and it is selected.
                    page.DeleteItemCommand.Execute(null);
                    Assert.Single(items);
                    Assert.Null(page.Model.SelectedItem.OrganizationUrl);
                    Assert.Same(items[0], page.SelectedItemModel.Model);
                });
            }
        }
    }
}
