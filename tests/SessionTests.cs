/*
 * Checks how sessions are stored and brought back. The Save to list picker shows each stored
 * session once however often it is refreshed. Adding a list opens the side panel for free accounts
 * or the list form for premium ones. Reopening on the same database restores settings, results and
 * an unfinished run, only for the same account. The SQLite helpers replace, delete and filter
 * rows. A temporary database passed to each Tool carries state from one window to the next.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Obsalin.ListService;
using Obsalin.Server;
using Sunny.UI;
using Xunit;

namespace Obsalin.Tests
{
    public class SessionTests
    {
        [Fact]
        public void SavedListsShowTheStoredSessionsAndAddOpensThePanelForFreeAccounts()
        {
            using (var tool = new Tool())
            {
                var node = tool.CheckFirstList();
                Assert.Equal("CarpagesCa 1", node.Text);
                tool.Click("BtnRefreshList");
                Tool.Wait(300);
                // A second refresh must not add the same session again; the fixed wait gives it
                // time, as there is no change to poll for.
                Assert.Single(tool.Get<UIComboTreeView>("SaveToList").Nodes["Normal"].Nodes);

                var container = tool.Get<SplitContainer>("MainContainer");
                container.Panel2Collapsed = true;
                tool.Call("BtnAddList_Click", null, System.EventArgs.Empty);
                Tool.Pump(() => !container.Panel2Collapsed);
            }
        }

        [Fact]
        public void PremiumAddOpensTheListFormForAOneValueCategoryAndRefreshShowsEachListOnce()
        {
            // The premium flag is set on ListServer itself, not on this window, so it is turned
            // off in finally to keep it from reaching later tests.
            ListServer.SetPremiumForTest(true);
            try
            {
                using (var tool = new Tool())
                {
                    Assert.Equal("Save to list", Tool.Answer(() => tool.Click("BtnAddList"), DialogResult.Cancel));
                    // The added schedule shares the session's category; refreshing twice must
                    // neither duplicate its node nor add a second schedule.
                    tool.Session.Sessions.Add(new MyObsaLinSchedule { CategoryId = tool.Session.Category, MyObsaLinId = 7, FlNaCoId = "Premium list" });
                    var premium = tool.Get<UIComboTreeView>("SaveToList").Nodes["Obsalin"];
                    tool.Click("BtnRefreshList");
                    Tool.Pump(() => premium.Nodes.Count > 0);
                    tool.Click("BtnRefreshList");
                    Tool.Wait(300);
                    Assert.Single(premium.Nodes);
                    Assert.Single(tool.Session.Sessions);
                }
            }
            finally
            {
                ListServer.SetPremiumForTest(false);
            }
        }

        [Fact]
        public void TheNextOpeningForTheSameAccountRestoresTheSessionAndItsRun()
        {
            var database = Path.GetTempFileName();
            using (var tool = new Tool(database))
            {
                tool.Get<TextBox>("LimitResults").Text = "25";
                tool.Get<CheckBox>("IsDebug").Checked = true;
                // The stored JSON is polled because the save is not expected to have happened when
                // the setters return.
                Tool.Pump(() => Stored(database).Contains("\"TargetLimit\":25,\"IsDebug\":true"));
                tool.Get<AxScrape>("Result").AddData(new Lead { Name = "Dealer A", Url = Tool.Url("used-cars/a1.html") });
                Tool.Pump(() => Stored(database).Contains("Dealer A"));
            }

            using (var tool = new Tool(database))
            {
                Assert.Equal(25, tool.Session.TargetLimit);
                Assert.True(tool.Get<CheckBox>("IsDebug").Checked);
                Assert.Equal("Dealer A", tool.Get<AxScrape>("Result").Datas.Single().Name);
                // Restored results are expected to show the export button at once, without a run.
                Assert.True(tool.Get<Control>("BtnExportToExcel").Visible);
                tool.ShortWaits();
                tool.CheckFirstList();
                tool.Click("BtnProses");
                // Closing this window while IsProcessing is stored as true sets up the next
                // opening to resume the run.
                Tool.Pump(() => Stored(database).Contains("\"IsProcessing\":true"));
            }

            using (var tool = new Tool(database))
            {
                // The reopened window is expected to resume by itself: the button reads Stop and
                // targets get collected again.
                Assert.Equal("Stop", tool.Get<Button>("BtnProses").Text);
                Tool.Pump(() => tool.Session.Targets.Count > 0);
            }

            using (var other = new Tool(database, 2))
            {
                // Account 2 has nothing stored, so it starts from the defaults, where the test
                // expects a limit of 10.
                Assert.Equal(10, other.Session.TargetLimit);
            }
        }

        private static string Stored(string database)
        {
            // Reads the Data JSON of the only row with Id 1; Single throws if there is no such row
            // or more than one.
            return ObsalinServer.ListAll<AppsSession>("Id", "1", database).Result.Single().Data;
        }

        [Fact]
        public void StorageReplacesDeletesByIdAndListsByAQuotedValue()
        {
            var database = BaseConfig<AppConfig>.Current.SQLiteQur = Path.GetTempFileName();
            // The second insert with the same Id replaces the first, so one O'Brien row with
            // SchName second remains; the apostrophe checks that the filter value is quoted.
            SQLite.InsertOrReplaceAsync(new AppsSession { Id = 1, CatId = "O'Brien", SchName = "first" }).Wait();
            SQLite.InsertOrReplaceAsync(new AppsSession { Id = 1, CatId = "O'Brien", SchName = "second" }).Wait();
            SQLite.InsertOrReplaceAsync(new AppsSession { Id = 2, CatId = "other" }).Wait();
            Assert.Equal("second", ObsalinServer.ListAll<AppsSession>("CatId", "O'Brien", database).Result.Single().SchName);

            // Deleting Id 1 must leave row 2 in place.
            SQLite.DeleteByIdAsync<AppsSession>(1, database).Wait();
            Assert.Empty(ObsalinServer.ListAll<AppsSession>("CatId", "O'Brien", database).Result);
            Assert.Single(ObsalinServer.ListAll<AppsSession>("CatId", "other", database).Result);
        }
    }
}
