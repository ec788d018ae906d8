/*
 * Starts a scrape run from the form. It checks that a list is chosen, then copies the form inputs
 * into the shared Session, clears the earlier log, results and targets, and locks the input
 * controls. The process button becomes a stop button, the counters and paging are reset, the save
 * timers are switched on, the session is persisted and browser driver setup is awaited. The step
 * counter records how far setup got, so a failure can log it before StopScrape runs. The nested
 * static classes hold dynamic call sites that are created once and then reused.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Obsalin;

namespace Obsalin
{
    public partial class FrmCarpagesCa : FrmWithCallBack
    {
        private async void StartScrape()
        {
            // Each phase sets step before it runs, so the catch block reports the last phase
            // reached; for example, a failure inside InitDriver logs step 6.
            int step = 0;
            try
            {
                step = 1;
                // If SaveToList has empty text, only a warning is shown, and the controls and
                // Session are left as they were.
                if (string.IsNullOrEmpty(this.SaveToList.Text))
                {
                    this.ShowWarningDialog(global::AppConfig.Current.SelectListBeforeStart, false);
                }
                else
                {
                    step = 2;
                    // The button is disabled during setup so a second click cannot start another
                    // run on top of this one.
                    this.BtnProses.Enabled = false;
                    step = 3;
                    this.Session.Category = this.Category.Text;
                    // TargetLimit is assigned only when the text is numeric; otherwise it keeps
                    // its earlier value.
                    if (StringHelper.IsNumber(this.LimitResults.Text)) this.Session.TargetLimit = Convert.ToInt32(this.LimitResults.Text);
                    this.Session.IsDebug = this.IsDebug.Checked;
                    this.Session.IsLoadImage = this.IsLoadImages.Checked;
                    step = 4;

                    this.Session.LastProcess = global::Module1.SERT("⁃\u2064ⁱ\u2062\u2064⁃\u2073\u2062ⁱ\u2060⁵", 1362305040);
                    this.AddLog(global::AppConfig.Current.Starting, global::Module1.SERT("׆סשנ", 84018575), true);

                    // The call site is built on the first run and kept in a static field, so later
                    // runs skip the binder setup.
                    if (InvokeCallSites.LogInvoker == null)
                    {
                        InvokeCallSites.LogInvoker = CallSite<Action<CallSite, object, Account, string>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.ResultDiscarded, global::Module1.SERT("䞴䞳䞱䞱䟀䞻䟂䟁䞷䞳䞹䠂䟂䞼䟀䞵䟀䟈䟇䟈", 1607681945), null, typeof(FrmCarpagesCa), new Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo[] {Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType, null), Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.UseCompileTimeType | Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.Constant, null)}));
                    }

                    // FrmMenu is passed as object, so the member is resolved at runtime, with
                    // Account and a constant string as arguments.
                    InvokeCallSites.LogInvoker.Target(InvokeCallSites.LogInvoker, this.FrmMenu, this.Account, global::Module1.SERT("칞", 1797574254));
                    
                    this.Log.ClearData();
                    this.Result.ClearData();
                    this.Session.Targets.Clear();

                    // When the limit box holds this one value, it is replaced before the limit is
                    // parsed again below.
                    if (this.LimitResults.Text == global::Module1.SERT("閽", 1232311693))
                    {
                        this.LimitResults.Text = global::Module1.SERT("膫膪", 314999194);
                    }

                    this.Session.SearchKeyword = "";
                    this.Session.Category = this.Category.Text;
                    // This parse runs after the possible replacement above, so TargetLimit follows
                    // the updated text.
                    if (StringHelper.IsNumber(this.LimitResults.Text)) this.Session.TargetLimit = Convert.ToInt32(this.LimitResults.Text);
                    // ListIds and ListIdsStr come from two walks over the same checked nodes in
                    // the same order, so index i in each holds the Name and Text of the same node.
                    this.Session.ListIds = TreeviewHelper.Descendants(this.SaveToList.Nodes)
                        .Where(n => n.Checked)
                        .Select(n => n.Name)
                        .ToList();
                    this.Session.ListIdsStr = TreeviewHelper.Descendants(this.SaveToList.Nodes)
                        .Where(n => n.Checked)
                        .Select(n => n.Text)
                        .ToList();
                    this.Session.IsDebug = this.IsDebug.Checked;

                    this.Category.Enabled = false;
                    this.LimitResults.Enabled = false;
                    this.SaveToList.Enabled = false;
                    this.BtnAddList.Enabled = false;
                    this.BtnRefreshList.Enabled = false;
                    this.BtnOtherOptions.Enabled = false;
                    this.BtnActions.Enabled = false;

                    this.Progres.Visible = false;

                    this.BtnExportToExcel.Visible = this.Result.Datas.Count > 0;

                    // Page and scroll position start at 1, and the insert, update and ignored
                    // counters start at zero for the new run.
                    this.Session.Page = 1;
                    this.Session.ScrollKe = 1;
                    this.Session.IsProcessing = true;
                    this.Session.IsStopScroll = false;
                    this.BtnProses.Text = global::AppConfig.Current.Stop;
                    // The button is enabled again with the Stop caption, so the same button now
                    // ends the run.
                    this.BtnProses.Enabled = true;
                    this.Session.JmlInsert = 0;
                    this.Session.JmlUpdate = 0;
                    this.Session.JmlIgnored = 0;
                    step = 5;

                    //Timer
                    this.timerSaveSetting.Enabled = true;
                    this.timerSaveToDb.Enabled = true;

                    this.Session.LastUpdate = DateTime.Now;
                    // LastUpdate is set just before the session is saved, and saving happens
                    // before the driver wait starts.
                    this.SaveSession();
                    step = 6;
                    // Because this await is inside the try, a faulted driver setup still reaches
                    // the catch block and StopScrape.
                    await this.Browser.InitDriver();
                }
            }
            catch (Exception ex)
            {
                this.AddLog(string.Format(global::Module1.SERT("䋳ⴶ卲䈭ㅦ強〉弛刺嫷偙媳倢倷倪呓", 976524781), step, ex.Message), global::Module1.SERT("ỹổừễỿ巕儐儛嬞儞", 239876100), true);
                // StopScrape runs after the failure is logged, to end the run.
                this.StopScrape();
            }
        }

        private static class InvokeCallSites
        {
            public static CallSite<Action<CallSite, object, Account, string>> LogInvoker;
        }

        private static class FormCallSites
        {
            public static CallSite<Action<CallSite, FrmCarpagesCa, Account, object>> FormInvoker;
        }

        private static class AccountCallSites
        {
            public static CallSite<Action<CallSite, object, Account, string>> AccountInvoker;
        }

        private static class AltCallSites
        {
            public static CallSite<Action<CallSite, object, Account, string>> AltInvoker;
        }
    }
}
