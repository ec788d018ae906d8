// Stand-in for the WebView2 runtime and control (Microsoft.Web.WebView2.WinForms / .Core) and for
// WebView2.DevTools.Dom, which can't run or be had here. There is no renderer and no JavaScript engine:
// a page's HTML is loaded over HTTP(S), or from the local folder named by the environment variable
// OBSALIN_PAGES, kept as an HtmlAgilityPack document, and XPath is answered on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext { All, Document, Image }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; internal set; }
    }

    public class CoreWebView2WebResourceResponse
    {
        public CoreWebView2WebResourceResponse(int statusCode, string reasonPhrase)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        public int StatusCode { get; }
        public string ReasonPhrase { get; }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; internal set; }
        public CoreWebView2WebResourceContext ResourceContext => CoreWebView2WebResourceContext.Document;
        public CoreWebView2WebResourceResponse Response { get; set; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess => !Blocked && HttpStatusCode >= 200 && HttpStatusCode < 300;
        public int HttpStatusCode { get; internal set; }
        internal string Url { get; set; }
        internal bool Blocked { get; set; }
    }

    public class CoreWebView2SourceChangedEventArgs : EventArgs
    {
    }

    public class CoreWebView2Settings
    {
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsScriptEnabled { get; set; } = true;
    }

    public class CoreWebView2Profile
    {
        // No cache of loaded pages is kept: nothing to clear.
        public Task ClearBrowsingDataAsync() => Task.CompletedTask;
    }

    public class CoreWebView2CookieManager
    {
        private HttpClient client;

        // Cookies set by responses live in the client's CookieContainer; a new client has none.
        public void DeleteAllCookies() => client = null;

        internal HttpClient Client
        {
            get
            {
                if (client == null)
                {
                    var c = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
                    c.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 Obsalin");
                    client = c;
                }
                return client;
            }
        }
    }

    public class CoreWebView2
    {
        private readonly SynchronizationContext context;
        private readonly List<Regex> filters = new List<Regex>();
        private int current;

        // Without a captured context the navigation runs on the thread pool and raises its events there.
        internal CoreWebView2(SynchronizationContext context)
        {
            this.context = context ?? new SynchronizationContext();
        }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;

        public string Source { get; private set; } = "about:blank";
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public CoreWebView2Profile Profile { get; } = new CoreWebView2Profile();
        public CoreWebView2CookieManager CookieManager { get; } = new CoreWebView2CookieManager();
        public HtmlDocument Document { get; private set; } = Parse("");
        public string DocumentHtml => Document.DocumentNode.OuterHtml;

        // The navigation runs on the captured context, so its events are raised on the UI thread.
        public void Navigate(string uri)
        {
            var target = new Uri(uri);
            int id = Interlocked.Increment(ref current);
            context.Post(s => _ = RunAsync(target, id), null);
        }

        public void Stop() => Interlocked.Increment(ref current);

        // Image filters are accepted, but images are never requested (no renderer).
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context)
        {
            if (context != CoreWebView2WebResourceContext.Image)
            {
                filters.Add(new Regex("^" + Regex.Escape(uri).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase));
            }
        }

        public Task<string> ExecuteScriptAsync(string script) => Task.FromResult("null");

        public Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson) =>
            Task.FromResult("{}");

        private async Task RunAsync(Uri uri, int id)
        {
            string url = uri.AbsoluteUri;
            if (id != current)
            {
                return;
            }
            NavigationStarting?.Invoke(this, new CoreWebView2NavigationStartingEventArgs { Uri = url });
            if (filters.Any(f => f.IsMatch(url)))
            {
                var e = new CoreWebView2WebResourceRequestedEventArgs();
                e.Request = new CoreWebView2WebResourceRequest { Uri = url };
                WebResourceRequested?.Invoke(this, e);
                if (e.Response != null)
                {
                    Complete(id, e.Response.StatusCode, url, true);
                    return;
                }
            }
            var page = await Task.Run(() => LoadAsync(uri));
            if (id == current)
            {
                bool changed = Source != page.Item3;
                Source = page.Item3;
                Document = Parse(page.Item2);
                if (changed)
                {
                    SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs());
                }
            }
            Complete(id, page.Item1, page.Item3, false);
        }

        private void Complete(int id, int status, string url, bool blocked)
        {
            if (id == current)
            {
                var e = new CoreWebView2NavigationCompletedEventArgs { HttpStatusCode = status, Url = url, Blocked = blocked };
                NavigationCompleted?.Invoke(this, e);
            }
        }

        private static HtmlDocument Parse(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            return doc;
        }

        // (status code, HTML, final address); a failed request is status 0 with no HTML.
        private async Task<Tuple<int, string, string>> LoadAsync(Uri uri)
        {
            string folder = Environment.GetEnvironmentVariable("OBSALIN_PAGES");
            if (uri.Scheme == "about")
            {
                return Tuple.Create(200, "", uri.AbsoluteUri);
            }
            if (!string.IsNullOrEmpty(folder))
            {
                string path = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
                path = Path.Combine(folder, path.Length == 0 || path.EndsWith("/") ? path + "index.html" : path);
                bool found = File.Exists(path);
                return Tuple.Create(found ? 200 : 404, found ? File.ReadAllText(path) : "", uri.AbsoluteUri);
            }
            try
            {
                using (var response = await CookieManager.Client.GetAsync(uri))
                {
                    string html = await response.Content.ReadAsStringAsync();
                    return Tuple.Create((int)response.StatusCode, html, response.RequestMessage.RequestUri.AbsoluteUri);
                }
            }
            catch (Exception)
            {
                return Tuple.Create(0, "", uri.AbsoluteUri);
            }
        }

        // The node's text without script/style, entities decoded, whitespace collapsed
        // (with keepLines, within each line, empty lines dropped).
        internal static string Text(HtmlNode node, bool keepLines)
        {
            var sb = new StringBuilder();
            foreach (var t in node.DescendantsAndSelf().OfType<HtmlTextNode>())
            {
                if (!t.Ancestors().Any(a => a.Name == "script" || a.Name == "style"))
                {
                    sb.Append(t.Text);
                }
            }
            var lines = HtmlEntity.DeEntitize(sb.ToString()).Split(keepLines ? '\n' : '\0')
                .Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0);
            return string.Join("\r\n", lines);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    using System.Windows.Forms;

    public class WebView2 : Control
    {
        private readonly TextBox address = new TextBox { ReadOnly = true, Dock = DockStyle.Top };
        private readonly TextBox page = new TextBox
        {
            ReadOnly = true,
            Multiline = true,
            ScrollBars = ScrollBars.Both,
            Dock = DockStyle.Fill
        };

        public WebView2()
        {
            Controls.Add(page);
            Controls.Add(address);
            // Mono shrinks a new TextBox to one line when its window is made: lay out again after.
            page.HandleCreated += (s, e) => BeginInvoke(new Action(PerformLayout));
        }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Uri Source
        {
            get => CoreWebView2 == null ? null : new Uri(CoreWebView2.Source);
            set
            {
                EnsureCoreWebView2Async();
                CoreWebView2.Navigate(value.AbsoluteUri);
            }
        }

        public Task EnsureCoreWebView2Async()
        {
            if (CoreWebView2 == null)
            {
                CoreWebView2 = new CoreWebView2(SynchronizationContext.Current);
                CoreWebView2.NavigationStarting += (s, e) => NavigationStarting?.Invoke(this, e);
                CoreWebView2.SourceChanged += (s, e) => SourceChanged?.Invoke(this, e);
                CoreWebView2.NavigationCompleted += OnCompleted;
            }
            return Task.CompletedTask;
        }

        public void Stop() => CoreWebView2?.Stop();

        private void OnCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            address.Text = e.Url;
            if (e.IsSuccess)
            {
                page.Text = CoreWebView2.Text(CoreWebView2.Document.DocumentNode, true);
            }
            else
            {
                page.Text = (e.Blocked ? "Blocked: " : "Not found: ") + e.Url;
            }
            NavigationCompleted?.Invoke(this, e);
        }
    }
}

namespace WebView2.DevTools.Dom
{
    public static class DevToolsContextExtensions
    {
        public static Task<WebView2DevToolsContext> CreateDevToolsContextAsync(this CoreWebView2 core) =>
            Task.FromResult(new WebView2DevToolsContext(core));
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public bool IsLoaded { get; internal set; }
    }

    public class ScriptNotifyEventArgs : EventArgs
    {
        public string Value { get; set; }
    }

    public class WebView2DevToolsContext : IDisposable
    {
        private readonly CoreWebView2 core;

        internal WebView2DevToolsContext(CoreWebView2 core)
        {
            this.core = core ?? throw new ArgumentNullException(nameof(core));
            core.NavigationStarting += OnStarting;
            core.NavigationCompleted += OnCompleted;
        }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        // Never raised: with no JavaScript engine no page script can notify.
#pragma warning disable CS0067
        public event EventHandler<ScriptNotifyEventArgs> ScriptNotify;
#pragma warning restore CS0067

        public async Task<HtmlElement[]> XPathAsync(string xpath) =>
            HtmlElement.Select(core, core.Document.DocumentNode, xpath);

        public async Task<string> GetContentAsync() => core.DocumentHtml;

        public Task DisposeAsync()
        {
            Dispose();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            core.NavigationStarting -= OnStarting;
            core.NavigationCompleted -= OnCompleted;
        }

        private void OnStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs { IsLoaded = false });
        }

        private void OnCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs { IsLoaded = true });
            }
        }
    }

    public class HtmlElement
    {
        private readonly CoreWebView2 core;
        private readonly HtmlNode node;

        internal HtmlElement(CoreWebView2 core, HtmlNode node)
        {
            this.core = core;
            this.node = node;
        }

        internal static HtmlElement[] Select(CoreWebView2 core, HtmlNode node, string xpath)
        {
            var found = node.SelectNodes(xpath);
            return found == null ? new HtmlElement[0] : found.Select(n => new HtmlElement(core, n)).ToArray();
        }

        public async Task<HtmlElement[]> XPathAsync(string xpath) => Select(core, node, xpath);

        // No engine runs the script; the three forms the program uses are recognised in its text.
        public async Task<object> EvaluateFunctionAsync(string script, params object[] args)
        {
            if (script.Contains("element.innerText"))
            {
                return CoreWebView2.Text(node, false);
            }
            if (script.Contains("element.href"))
            {
                return Resolve(node.GetAttributeValue("href", null));
            }
            if (script.Contains("element.style.background"))
            {
                string style = HtmlEntity.DeEntitize(node.GetAttributeValue("style", ""));
                var m = Regex.Match(style, @"(^|;)\s*background\s*:([^;]*)", RegexOptions.IgnoreCase);
                return m.Groups[2].Value.Trim();
            }
            return null;
        }

        public async Task<T> EvaluateFunctionAsync<T>(string script, params object[] args) =>
            await EvaluateFunctionAsync(script, args) is T value ? value : default(T);

        public async Task RemoveAttributeAsync(string name) => node.Attributes.Remove(name);

        // Follows the href of this element or of its nearest anchor ancestor; only http(s)
        // addresses are loaded (javascript:, mailto: and the like do nothing).
        public async Task ClickAsync()
        {
            var anchor = node.AncestorsAndSelf().FirstOrDefault(n => n.Name == "a" && n.Attributes["href"] != null);
            string url = Resolve(anchor?.GetAttributeValue("href", null));
            if (url != null && (url.StartsWith("http://") || url.StartsWith("https://")))
            {
                core.Navigate(url);
            }
        }

        public async Task<string> GetBaseUriAsync() => core.Source;

        private string Resolve(string href)
        {
            if (href == null)
            {
                return null;
            }
            href = HtmlEntity.DeEntitize(href).Trim();
            return Uri.TryCreate(new Uri(core.Source), href, out Uri uri) ? uri.AbsoluteUri : href;
        }
    }
}
