/*
 * Checks two things without starting the app: ExportMessages, which collects level-tagged
 * messages, tracks the worst level and merges other collections, and
 * EdmVersionTranslatorItemModel, which looks up a column in an XML file of rows. The translator
 * test writes its own file under the temp folder and deletes it at the end.
 */
using System.Collections.Generic;
using System.IO;
using VelroLor.DataManager.Lib.Message;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Service;
using Xunit;

namespace VelroLor.Edm.Tests
{
    /// <summary>
    /// The rules the export rests on: its messages and the translators.
    /// </summary>
    public class ExportRulesTests
    {
        [Fact]
        public void ExportMessagesKeepTheWorstLevelMergeAndMaskTheAppFolder()
        {
            var heard = new List<string>();
            // The callback gets each message as it was added, with the real folder path, while the
            // stored copy is masked.
            var portfolio = new ExportMessages((level, message) => heard.Add(message));
            portfolio.Add(MessageLevel.Info, "started");
            // With only an Info message added, the worst level reported is Success.
            Assert.Equal(MessageLevel.Success, portfolio.WorstLevel);
            portfolio.Add(MessageLevel.Warn, "no rows in " + Path.Combine(FileConstants.FolderApp, "LastExport"));
            portfolio.Add(MessageLevel.Info, "done");
            Assert.Equal(MessageLevel.Warn, portfolio.WorstLevel);
            // The stored message has the FolderApp path replaced by <AppFolder>.
            Assert.Equal("no rows in " + Path.Combine("<AppFolder>", "LastExport"), portfolio.Messages[1].Message);
            Assert.Equal("no rows in " + Path.Combine(FileConstants.FolderApp, "LastExport"), heard[1]);

            var all = new ExportMessages();
            // Merging null or an empty collection adds no messages.
            all.Merge(null);
            all.Merge(new ExportMessages());
            Assert.Empty(all.Messages);
            all.Add(MessageLevel.Error, "failed");
            all.Merge(portfolio);
            Assert.Equal(MessageLevel.Error, all.WorstLevel);
            // ToString joins the messages with a blank line between each. This collection's own
            // messages come first and the merged ones follow in their order.
            Assert.Equal("failed\n\nstarted\n\nno rows in " + Path.Combine("<AppFolder>", "LastExport") + "\n\ndone", all.ToString());
        }

        [Fact]
        public void TranslatorFallsBackToTheFirstRowAndCachesItsFile()
        {
            var file = Path.Combine(Path.GetTempPath(), "VelroLorEdmTests", System.Guid.NewGuid().ToString("N") + ".xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<rows><row><Code>A</Code><Name>Alpha</Name></row><row><Code>B</Code><Name>Beta</Name></row><row><Code>O'B</Code><Name>Obe</Name></row></rows>");
            var translator = new EdmVersionTranslatorItemModel { OutputColumn = "Name", Path = file };

            // The row is found by its Code value and its Name is returned. Z matches no row, so
            // the first row's Name, Alpha, is returned.
            Assert.Equal("Beta", translator.Translate(new Dictionary<string, string> { { "Code", "B" } }));
            Assert.Equal("Alpha", translator.Translate(new Dictionary<string, string> { { "Code", "Z" } }));
            // A value containing an apostrophe still matches its row.
            Assert.Equal("Obe", translator.Translate(new Dictionary<string, string> { { "Code", "O'B" } }));

            // a translator of another column of the same file gets its own results
            var codes = new EdmVersionTranslatorItemModel { OutputColumn = "Code", Path = file };
            Assert.Equal("B", codes.Translate(new Dictionary<string, string> { { "Code", "B" } }));

            // the file is read once per path, by every translator that names it
            File.WriteAllText(file, "<rows><row><Code>B</Code><Name>Changed</Name></row></rows>");
            // A new translator on the same path gets the contents read earlier, so the rewritten
            // file is not seen and Beta is still returned.
            var another = new EdmVersionTranslatorItemModel { OutputColumn = "Name", Path = file };
            Assert.Equal("Beta", another.Translate(new Dictionary<string, string> { { "Code", "B" } }));
            File.Delete(file);
        }
    }
}
