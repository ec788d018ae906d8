/*
 * Tests the tool window through a Tool fixture. The first test checks translated captions, the log
 * and result controls hosted in their tabs, the WebView2 browser in the main split panel and the
 * first saved list. The second starts a run and then stops it.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Obsalin.Tests
{
    public class ToolWindowTests
    {
        [Fact]
        public void OpensTranslatedWithGridsBrowserAndSavedLists()
        {
            using (var tool = new Tool())
            {
                Assert.Equal("Category", tool.Get<Label>("LblCategory").Text);
                Assert.Equal("Start", tool.Get<Button>("BtnProses").Text);
                Assert.IsType<AxLog>(tool.Get<TabPage>("TabLogs").Controls[0]);
                Assert.IsType<AxScrape>(tool.Get<TabPage>("TabResult").Controls[0]);
                Assert.IsType<Microsoft.Web.WebView2.WinForms.WebView2>(tool.Get<SplitContainer>("MainContainer").Panel1.Controls[0]);
                Assert.Equal("CarpagesCa 1", tool.CheckFirstList().Text);
            }
        }

        [Fact]
        public void StopEndsTheRunAndDisposesTheBrowser()
        {
            using (var tool = new Tool())
            {
                tool.ShortWaits();
                tool.CheckFirstList();
                // BtnProses starts the run, so CheckFirstList is called first to tick a saved
                // list.
                tool.Click("BtnProses");
                // Stop is called only once the browser's Driver is set, so the run is under way
                // when it is stopped.
                Tool.Pump(() => tool.Browser.Driver != null);
                tool.Form.Stop();
                Assert.False(tool.Session.IsProcessing);
                Assert.True(tool.Browser.WebView.IsDisposed);
            }
        }
    }
}
