/*
 * Handles browser lifecycle events for this form: resetting the embedded WebView2 session,
 * refreshing the data count once the page is ready, and wiring the driver's events once it exists.
 * TryClearBrowsingData wipes profile data, cookies and localStorage, runs a DevTools command, then
 * reloads the current page. OnBrowserReady and OnDriverInitiated catch their own exceptions and
 * send them to AddLog, since async void callers cannot observe failures.
 */
using Microsoft.Web.WebView2.Core;
using Sunny.UI;
using System;
using System.Threading.Tasks;
namespace Obsalin
{
    public partial class FrmCarpagesCa : FrmWithCallBack
    {
        #region Event
        private async Task TryClearBrowsingData()
        {
            try
            {
                // If WebView2 has not finished initializing, nothing is cleared and no message is
                // shown.
                if (Browser.WebView.CoreWebView2 != null)
                {
                    CoreWebView2Profile Profile = Browser.WebView.CoreWebView2.Profile;
                    await Profile.ClearBrowsingDataAsync();
                    CoreWebView2CookieManager CookieManager = Browser.WebView.CoreWebView2.CookieManager;
                    CookieManager.DeleteAllCookies();
                    // localStorage is cleared by script because the page still holds it; this must
                    // run before the reload below.
                    await Browser.WebView.CoreWebView2.ExecuteScriptAsync("window.localStorage.clear()");
                    await Browser.WebView.CoreWebView2.CallDevToolsProtocolMethodAsync(Module1.SERT("하바장조", 319268018), Module1.SERT("⥖⥐", 1572809005));
                    UIMessageTip.ShowOk($"{BaseConfig<AppConfig>.Current.Successfully}", -1, null, null, false);
                    // Reloading the same source makes the page start again from the cleared state.
                    await Browser.NavigateToAsync(Browser.WebView.Source.ToString());
                }
            }
            catch (Exception ex)
            {
                AddLog(Module1.SERT("", 1945101044) + ex.Message, Module1.SERT("", 558932057));
            }
        }
        #endregion

        private async void OnBrowserReady()
        {
            try
            {
                // The UI is refreshed only while no processing run is active.
                if (!Session.IsProcessing)
                {
                    // A positive id enables the button, so 0 gives false and 5 gives true.
                    await this.Browser.SetIsObsalinDtBtn(Session.MyObsaLinId > 0);
                    await Browser.ReloadObsalinDataCount(Sunny.UI.BaseConfig<AppConfig>.Current.ObsaLinListEdHdgCarpagesCa);
                    // Invoke runs these label and popup updates on the UI thread, because the
                    // awaits above may resume elsewhere.
                    this.Invoke(new Action(() => { LblData.Text = "Data: " + Browser.ObsalinDataCount; }));
                    this.Invoke(new Action(() => { PopLoading.Visible = false; }));
                }
            }
            catch (Exception ex)
            {
                AddLog(Module1.SERT("", 919958692) + ex.Message, Module1.SERT("될됗됗됊됗", 700626021));
            }
        }

        private async void OnDriverInitiated()
        {
            int Step = 0;
            try
            {
                this.Driver = Browser.Driver;
                this.Driver.LoadingStateChanged += OnLoadingStateChanged;
                // A finished load resets the progress bar to 0.
                this.Driver.LoadingStateChanged += (sender, e) => { if (e.IsLoaded) Progres.Value = 0; };
                this.Driver.ScriptNotify += OnDriverScriptNotify;
                // When the opening URL points at the API path, any running scrape is stopped and
                // the URL is handled at once on the UI thread.
                if (Session.OpeningUrl.Contains(Sunny.UI.BaseConfig<AppConfig>.Current.ObsaLinApiPath))
                {
                    this.Invoke(new Action(() => { Session.IsProcessing = false; StopScrape(); OnUrlChanged(this, Session.OpeningUrl); }));
                }
            }
            catch (Exception ex)
            {
                AddLog(string.Format(Module1.SERT("", 1878422985), Step, ex.Message), Module1.SERT("", 1875395157));
            }
        }
    }
}
