/*
 * Checks three model rules without the UI. SqlServerAuthModel builds its connection string
 * according to AuthType and masks the password in ToString. EdmVersionConfigModel picks a version
 * entry by model type and version pattern. SqlServerAuthListModel keeps a selected item and a
 * single blank entry.
 */
using System.Collections.ObjectModel;
using VelroLor.Edm.Model.Config;
using Xunit;

namespace VelroLor.Edm.Tests
{
    /// <summary>
    /// The rules the login and database pages rest on.
    /// </summary>
    public class ModelRulesTests
    {
        [Fact]
        public void SqlServerConnectionStringFollowsTheAuthType()
        {
            // Under AUTH_WINDOWS the built string still carries User ID and Password, along with
            // MultipleActiveResultSets and a 60-second Connect Timeout.
            var login = new SqlServerAuthModel { AuthType = SqlServerAuthModel.AUTH_WINDOWS, ServerName = "server,1433", Username = "user", Password = "pw-secret" };
            var built = login.SqlServerConnectionString;
            Assert.Contains("Data Source=server,1433", built);
            Assert.Contains("User ID=user", built);
            Assert.Contains("Password=pw-secret", built);
            Assert.Contains("MultipleActiveResultSets=True", built);
            Assert.Contains("Connect Timeout=60", built);

            // ToString writes PASSWORD in place of the real password, so the text never holds it.
            var text = login.ToString();
            Assert.DoesNotContain("pw-secret", text);
            Assert.Contains("Password=PASSWORD", text);

            // Trusted mode gives Integrated Security and no User ID once Username and Password are
            // cleared.
            login.AuthType = SqlServerAuthModel.AUTH_TRUSTED;
            login.Username = null;
            login.Password = null;
            Assert.Contains("Integrated Security=True", login.SqlServerConnectionString);
            Assert.DoesNotContain("User ID", login.SqlServerConnectionString);

            // In connection-string mode the stored text is returned unchanged.
            login.AuthType = SqlServerAuthModel.AUTH_CONNECTION_STRING;
            login.ConnectionString = "Server=other;Database=x";
            Assert.Equal("Server=other;Database=x", login.SqlServerConnectionString);
        }

        [Fact]
        public void FindConfigForVersionMatchesModelAndPatternInOrder()
        {
            var first = new EdmVersionItemModel { ModelType = "EDM", ValidVersions = new ObservableCollection<string> { @"^18\." } };
            var second = new EdmVersionItemModel { ModelType = "EDM", ValidVersions = new ObservableCollection<string> { @"^1", @"^9\." } };
            var cede = new EdmVersionItemModel { ModelType = "CEDE", ValidVersions = new ObservableCollection<string> { @"^18\." } };
            // The CEDE entry is listed first, so a match must also check the model type. Entries
            // are tried in list order: "18.0" fits first's ^18\. before second's ^1. "9.9" fits
            // only ^9\.. "10.0" CEDE gets null although EDM's ^1 would match. "8.0" EDM fits no
            // pattern.
            var config = new EdmVersionConfigModel { EdmVersions = new ObservableCollection<EdmVersionItemModel> { cede, first, second } };

            Assert.Same(first, config.FindConfigForVersion("18.0", "EDM"));
            Assert.Same(second, config.FindConfigForVersion("9.9", "EDM"));
            Assert.Same(cede, config.FindConfigForVersion("18.2", "CEDE"));
            Assert.Null(config.FindConfigForVersion("10.0", "CEDE"));
            Assert.Null(config.FindConfigForVersion("8.0", "EDM"));
        }

        [Fact]
        public void ListModelKeepsOneSelectedEntryAndOneBlank()
        {
            var list = new SqlServerAuthListModel();
            // A guid that is not found leaves a single blank item, and that item is selected.
            list.SelectGuid("no-such-guid");
            Assert.Single(list.Items);
            Assert.Same(list.Items[0], list.SelectedItem);

            // AddItem adds nothing while the selected entry is still blank.
            list.AddItem();
            Assert.Single(list.Items);

            list.SelectedItem.ServerName = "one";
            list.AddItem();
            list.SelectedItem.ServerName = "two";
            list.SelectGuid(list.Items[0].Guid);
            Assert.Equal("one", list.SelectedItem.ServerName);

            // After the reset the list is "two" followed by a blank entry, and the blank one is
            // selected.
            list.ResetSelected();
            Assert.Equal(new[] { "two", null }, new[] { list.Items[0].ServerName, list.Items[1].ServerName });
            Assert.Same(list.Items[1], list.SelectedItem);
        }
    }
}
