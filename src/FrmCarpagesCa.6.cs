using Microsoft.Web.WebView2.Core;
using Sunny.UI;
using System;
namespace Obsalin
{
    public partial class FrmCarpagesCa : FrmWithCallBack
    {
        #region Event
        private async void FrmCarpagesCa_Load(object sender, EventArgs e)
        {
            try
            {
                if (Browser.WebView.CoreWebView2 != null)
                {
                    CoreWebView2Profile Profile = Browser.WebView.CoreWebView2.Profile;
                    await Profile.ClearBrowsingDataAsync();
                    CoreWebView2CookieManager CookieManager = Browser.WebView.CoreWebView2.CookieManager;
                    CookieManager.DeleteAllCookies();
                    var result = await Browser.WebView.CoreWebView2.ExecuteScriptAsync("window.localStorage.clear()");
                    result = await Browser.WebView.CoreWebView2.CallDevToolsProtocolMethodAsync(Module1.SERT("하바장조", 319268018), Module1.SERT("⥖⥐", 1572809005));
                    UIMessageTip.ShowOk($"{BaseConfig<AppConfig>.Current.Successfully}", -1, null, null, false);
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
                this.Invoke(new Action(async () =>
                {
                }));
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
                this.Invoke(new Action(async () =>
                {
                }));
            }
            catch (Exception ex)
            {
                AddLog(string.Format(Module1.SERT("", 1878422985), Step, ex.Message), Module1.SERT("", 1875395157));
            }
        }
    }
}
