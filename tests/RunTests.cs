/*
 * Drives the whole scraping run against the generated pages. Starting needs a checked saved list.
 * The list phase follows next links collecting ad links up to the limit and skipping repeats, and
 * the detail phase then opens each target. Stopping, finishing and continuing are checked through
 * the Start/Stop button text, the Category control's enabled state, the log and the stored session
 * JSON. Message.CannotFindTitle is the log line the tests wait on, as the generated ad pages are
 * expected to produce it when the detail step opens them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Message = Obsalin.Localization.Message;
using Obsalin.Server;
using Xunit;

namespace Obsalin.Tests
{
    public class RunTests
    {
        [Fact]
        public void StartWithoutAListWarnsAndStartsNothing()
        {
            using (var tool = new Tool())
            {
                // The warning is a modal box, so Answer closes it and returns its text.
                var warning = Tool.Answer(() => tool.Click("BtnProses"), DialogResult.OK);
                Assert.Contains("Select a list", warning);
                Assert.False(tool.Session.IsProcessing);
                Assert.True(tool.Get<Control>("Category").Enabled);
            }
        }

        [Fact]
        public void StartCollectsTargetsAcrossPagesUpToTheLimitThenGetsDetails()
        {
            using (var tool = new Tool())
            {
                tool.ShortWaits();
                // Setting 3 and then clearing the box leaves the limit at 3, because an empty
                // entry is not a number; the asserts below expect exactly three targets.
                tool.Get<TextBox>("LimitResults").Text = "3";
                tool.Get<TextBox>("LimitResults").Text = "";
                var list = tool.CheckFirstList();
                tool.Click("BtnProses");
                Assert.Equal("Stop", tool.Get<Button>("BtnProses").Text);
                Assert.False(tool.Get<Control>("Category").Enabled);
                Assert.Equal(new[] { list.Name }, tool.Session.ListIds);

                Tool.Pump(() => tool.Logged(Message.CannotFindTitle));
                // Page 1 gives a1 and a2, the second a1 link being a repeat; page 2 adds b1, and
                // the limit of 3 stops the list phase before b2.
                Assert.Equal(new[] { "a1", "a2", "b1" }.Select(a => Tool.Url("used-cars/" + a + ".html")), tool.Session.Targets.Select(t => t.Url));
                Assert.True(tool.Logged("Page 2: 3/3"));
                Assert.True(tool.Logged("Get detail 1/3 A1"));
            }
        }

        [Fact]
        public void ListPhaseSkipsDuplicatesAndEndsOnTheLastPage()
        {
            using (var tool = new Tool())
            {
                tool.ShortWaits();
                tool.Get<TextBox>("LimitResults").Text = "10";
                tool.CheckFirstList();
                tool.Click("BtnProses");
                Tool.Pump(() => tool.Logged(Message.CannotFindTitle));
                // With a limit of 10 all four distinct ads are taken, and the list phase ends
                // because page 2 has no next link.
                Assert.Equal(4, tool.Session.Targets.Count);
                Assert.True(tool.Logged("Page 2: 4/10"));
            }
        }

        [Fact]
        public void StopUnlocksLogsAndSaves()
        {
            using (var tool = new Tool())
            {
                tool.ShortWaits();
                tool.CheckFirstList();
                tool.Click("BtnProses");
                // Waiting for the driver makes the stop land during a run rather than before it
                // starts.
                Tool.Pump(() => tool.Browser.Driver != null);
                tool.Click("BtnProses");
                Assert.False(tool.Session.IsProcessing);
                Assert.Equal("Start", tool.Get<Button>("BtnProses").Text);
                Assert.True(tool.Get<Control>("Category").Enabled);
                Assert.True(tool.Logged("Stopped by user"));
                // The stored JSON is polled because the save is not expected to be done when the
                // click returns.
                Tool.Pump(() => Stored(tool).Contains("\"IsProcessing\":false"));
            }
        }

        [Fact]
        public void GetDetailOpensEachTargetPastPagesWithoutTheHiddenTitleThenEndsTheRun()
        {
            using (var tool = new Tool())
            {
                // GetDetail is called without Start, so the running state Start would set is set
                // here; the test expects GetDetail to clear it at the end.
                tool.Session.IsProcessing = true;
                tool.Session.Targets = Targets("b2", "a1");
                var detail = (Task)tool.Call("GetDetail");
                Tool.Pump(() => detail.IsCompleted);
                Assert.True(tool.Logged("Get detail 1/2 b2"));
                Assert.True(tool.Logged(Message.CannotFindTitle));
                Assert.True(tool.Logged("Get detail 2/2 a1"));
                Assert.False(tool.Session.IsProcessing);
                Assert.Equal("Start", tool.Get<Button>("BtnProses").Text);
                // b2 is opened first, so ending on a1 shows the targets are visited in list order.
                Tool.Pump(() => tool.Browser.WebView.Source.ToString() == Tool.Url("used-cars/a1.html"));
            }
        }

        [Fact]
        public void ContinueLocksTheControlsAndGetsTheDetails()
        {
            using (var tool = new Tool())
            {
                // Continue works on the targets already in the session, here only a2, so the
                // browser is expected to end on a2's page.
                tool.Session.Targets = Targets("a2");
                tool.Call("BtnContinue_Click", null, System.EventArgs.Empty);
                Assert.Equal("Stop", tool.Get<Button>("BtnProses").Text);
                Assert.False(tool.Get<Control>("Category").Enabled);
                Tool.Pump(() => tool.Logged(Message.CannotFindTitle));
                Assert.Equal(Tool.Url("used-cars/a2.html"), tool.Browser.WebView.Source.ToString());
            }
        }

        private static List<LeadTarget> Targets(params string[] ads)
        {
            return ads.Select(a => new LeadTarget { Name = a, Url = Tool.Url("used-cars/" + a + ".html") }).ToList();
        }

        private static string Stored(Tool tool)
        {
            var rows = ObsalinServer.ListAll<AppsSession>("Id", "1", Sunny.UI.BaseConfig<AppConfig>.Current.SQLiteQur).Result;
            // An empty string stands for no stored row yet, so callers polling with Contains keep
            // waiting instead of failing.
            return rows.Count == 0 ? "" : rows[0].Data;
        }
    }
}
