using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Obsalin.ListService;
using WebView2.DevTools.Dom;

namespace Obsalin
{
    /// <summary>The form's browser: the WebView2 control, its DevTools context as Driver, and the list service's data calls.</summary>
    public class AxBrowser
    {
        public ObsalinBrowserConfig Cfg;
        public Microsoft.Web.WebView2.WinForms.WebView2 WebView;
        public WebView2DevToolsContext Driver;
        public int ObsalinDataCount;

        public event Action BrowserInitiated;
        public event Action BrowserReady;
        public event Action DriverInitiated;
        public event EventHandler<ObsalinEventArgs> ResponseFiltered;

        public AxBrowser(ObsalinBrowserConfig cfg)
        {
            Cfg = cfg;
            WebView = new Microsoft.Web.WebView2.WinForms.WebView2 { Dock = DockStyle.Fill };
        }

        /// <summary>Starts the browser, lets the form set its filters, opens the opening URL.</summary>
        public async Task InitBrowser()
        {
            await WebView.EnsureCoreWebView2Async();
            var core = WebView.CoreWebView2;
            core.Settings.AreDevToolsEnabled = Cfg.IsDebug;
            core.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.Image);
            core.WebResourceRequested += OnWebResourceRequested;
            BrowserInitiated?.Invoke();
            await NavigateAndWaitAsync(Cfg.OpeningUrl, 30000);
            BrowserReady?.Invoke();
        }

        /// <summary>Starts the browser when needed, makes a new Driver and opens the opening URL under it.</summary>
        public async Task InitDriver()
        {
            if (WebView.CoreWebView2 == null) await InitBrowser();
            Driver?.Dispose();
            Driver = await WebView.CoreWebView2.CreateDevToolsContextAsync();
            DriverInitiated?.Invoke();
            await NavigateToAsync(Cfg.OpeningUrl);
        }

        public void InitFilterUrl(string[] urls, CoreWebView2WebResourceContext context)
        {
            foreach (var url in urls) WebView.CoreWebView2.AddWebResourceRequestedFilter(url, context);
        }

        /// <summary>Opens the URL and waits until it has loaded or the time is up.</summary>
        public async Task NavigateAndWaitAsync(string url, int timeoutMs)
        {
            if (WebView.CoreWebView2 == null) await InitBrowser();
            var loaded = new TaskCompletionSource<bool>();
            EventHandler<CoreWebView2NavigationCompletedEventArgs> onCompleted = (s, e) => loaded.TrySetResult(e.IsSuccess);
            WebView.CoreWebView2.NavigationCompleted += onCompleted;
            WebView.CoreWebView2.Navigate(url);
            await Task.WhenAny(loaded.Task, Task.Delay(timeoutMs));
            WebView.CoreWebView2.NavigationCompleted -= onCompleted;
        }

        /// <summary>Starts opening the URL and returns at once.</summary>
        public async Task NavigateToAsync(string url)
        {
            if (WebView.CoreWebView2 == null) await InitBrowser();
            WebView.CoreWebView2.Navigate(url);
        }

        public void DisposeBrowser()
        {
            Driver?.Dispose();
            WebView.Parent?.Controls.Remove(WebView);
            WebView.Dispose();
        }

        public Task<bool> IsObsalinDtBtnExist()
        {
            return ListServer.IsPremiumAsync();
        }

        public Task SetIsObsalinDtBtn(bool shown)
        {
            return ListServer.SetDataButtonAsync(shown);
        }

        public async Task<int> GetObsalinDataCount(string key)
        {
            await ReloadObsalinDataCount(key);
            return ObsalinDataCount;
        }

        public async Task ReloadObsalinDataCount(string key)
        {
            ObsalinDataCount = await ListServer.CountAsync(key);
        }

        /// <summary>Blocks what a filter caught: images only while they are not allowed, blocked URLs always.</summary>
        private void OnWebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (e.ResourceContext == CoreWebView2WebResourceContext.Image && Cfg.IsAllowImages) return;
            e.Response = new CoreWebView2WebResourceResponse(403, "Blocked");
            ResponseFiltered?.Invoke(this, new ObsalinEventArgs { Url = e.Request.Uri });
        }
    }
}
