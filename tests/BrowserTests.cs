/*
 * Drives the tool window through Tool and checks how its browser pane and session react. The
 * search button opens the category page. Clearing the cache gives a new session with default
 * checkboxes, reloads the page and stores the reset values. The limit box takes only numbers, the
 * debug and image boxes reach both the session and the browser settings, and URL filters stop
 * navigation. Each test opens its own window and uses Tool.Pump, so asserts run only after the
 * message loop has delivered the navigation or save being checked.
 */
using System.Windows.Forms;
using Xunit;

namespace Obsalin.Tests
{
    public class BrowserTests
    {
        [Fact]
        public void SearchOpensTheCategoryPage()
        {
            using (var tool = new Tool())
            {
                tool.Click("btnSearch");
                // Navigation finishes asynchronously, so the message loop runs until Source
                // matches; Source is null-checked because it can be unset before the first
                // navigation ends.
                Tool.Pump(() => tool.Browser.WebView.Source?.ToString() == Tool.Url("annonces/voitures-occasion/"));
            }
        }

        [Fact]
        public void ClearCacheResetsAndSavesTheSessionAndReloadsThePage()
        {
            using (var tool = new Tool())
            {
                tool.Click("btnSearch");
                Tool.Pump(() => tool.Browser.WebView.Source?.ToString() == Tool.Url("annonces/voitures-occasion/"));
                // Non-default values are set first so the asserts after clearing can tell a reset
                // session from an untouched one.
                tool.Get<CheckBox>("IsDebug").Checked = true;
                tool.Get<TextBox>("LimitResults").Text = "7";
                var old = tool.Session;
                var reloads = 0;
                // The handler is attached only after the first navigation has finished, so the
                // count covers just the reload that clearing the cache triggers.
                tool.Browser.WebView.NavigationCompleted += (s, e) => reloads++;

                tool.Get<ToolStripMenuItem>("MnClearCache").PerformClick();
                Tool.Pump(() => reloads == 1);
                Assert.NotSame(old, tool.Session);
                Assert.Equal(0, tool.Session.TargetLimit);
                Assert.False(tool.Get<CheckBox>("IsDebug").Checked);
                Assert.True(tool.Get<CheckBox>("IsLoadImages").Checked);
                Assert.Equal(Tool.Url("annonces/voitures-occasion/"), tool.Browser.WebView.Source.ToString());
                // The save is polled rather than read once, since the stored row for Id 1 is
                // expected to reach the reset limit and debug flag only after the reload.
                Tool.Pump(() => Obsalin.Server.ObsalinServer.ListAll<AppsSession>("Id", "1", Sunny.UI.BaseConfig<AppConfig>.Current.SQLiteQur).Result[0].Data.Contains("\"TargetLimit\":0,\"IsDebug\":false"));
            }
        }

        [Fact]
        public void LimitBoxSetsTheLimitOnlyForNumbers()
        {
            using (var tool = new Tool())
            {
                tool.Get<TextBox>("LimitResults").Text = "25";
                Assert.Equal(25, tool.Session.TargetLimit);
                // A non-numeric entry keeps the earlier value of 25 instead of resetting it.
                tool.Get<TextBox>("LimitResults").Text = "abc";
                Assert.Equal(25, tool.Session.TargetLimit);
            }
        }

        [Fact]
        public void DebugAndLoadImagesReachTheSessionAndTheBrowser()
        {
            using (var tool = new Tool())
            {
                tool.Get<CheckBox>("IsDebug").Checked = true;
                tool.Get<CheckBox>("IsLoadImages").Checked = true;
                Assert.True(tool.Session.IsDebug);
                Assert.True(tool.Browser.Cfg.IsDebug);
                Assert.True(tool.Browser.Cfg.IsAllowImages);
            }
        }

        [Fact]
        public void BlockedUrlsAreNotLoaded()
        {
            using (var tool = new Tool())
            {
                // The filter is set before the page loads; navigating to a matching URL must
                // finish without leaving the category page, while a1 does not match and loads.
                tool.Session.Settings.FilterUrls = "*/a2.html";
                tool.Click("btnSearch");
                Tool.Pump(() => tool.Browser.WebView.Source?.ToString() == Tool.Url("annonces/voitures-occasion/"));
                var blocked = tool.Browser.NavigateAndWaitAsync(Tool.Url("used-cars/a2.html"), 5000);
                Tool.Pump(() => blocked.IsCompleted);
                Assert.Equal(Tool.Url("annonces/voitures-occasion/"), tool.Browser.WebView.Source.ToString());
                var allowed = tool.Browser.NavigateAndWaitAsync(Tool.Url("used-cars/a1.html"), 5000);
                Tool.Pump(() => allowed.IsCompleted);
                Assert.Equal(Tool.Url("used-cars/a1.html"), tool.Browser.WebView.Source.ToString());
            }
        }
    }
}
