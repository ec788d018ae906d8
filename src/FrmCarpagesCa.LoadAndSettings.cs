/*
 * Sets up a scraping form's first run and manages its settings and periodic saving. On load, the
 * form enables its action buttons, logs a ready message and, only if the last session is flagged
 * unfinished, asks whether to resume it. Resuming reuses the stored logs and results, while
 * declining starts a fresh session. In both cases the save timer is then started and the browser
 * driver is initialised. The settings dialog edits Session in place and is rolled back on cancel.
 * A changed URL filter rebuilds the browser.
 */
namespace Obsalin

{
    using System;

    using System.Collections.Generic;





    using System.Windows.Forms;

    using Sunny.UI;

    using AngleSharp;


    using Microsoft.CSharp.RuntimeBinder;

    using Microsoft.Web.WebView2.WinForms;

    using Newtonsoft.Json;

    using Mapster;

    using WebView2.DevTools.Dom;



    public partial class FrmCarpagesCa : FrmWithCallBack

    {

        public async void FrmCarpagesCa_Load(object sender, EventArgs e)

        {

            BtnProses.Enabled = true;

            BtnActions.Enabled = true;



            AddLog(BaseConfig<AppConfig>.Current.ReadyToStart, "KASIR MENYHALA", true);



            // With no unfinished session flagged, the handler stops after logging, so the save
            // timer and driver are not started here.
            if (IsLastSessionNotCompleted)

            {

                // Cleared before asking, so the flag is false whichever answer is chosen.
                IsLastSessionNotCompleted = false;



                var action = ShowAskDialog(

                        "",

                        BaseConfig<AppConfig>.Current.SessionNotCompleted.Replace("", this.ToolName),

                        UIStyle.Orange,

                        true);



                // Shows the stored logs and results, marks both changed so they redraw, and passes
                // the result count to the menu form. It returns before the reset below.
                if (action)

                {

                    BtnContinue.Visible = true;

                    Log.Datas = Session.Logs;

                    Log.AdaPerubahan = true;



                    Result.Datas = Session.Results;

                    Result.AdaPerubahan = true;



                    ((dynamic)FrmMenu).Got(Account, Result.Datas.Count.ToString());



                    timerSaveSetting.Enabled = true;

                    await Browser.InitDriver();



                    return;

                }

                else

                {

                    // Declining falls through to the reset, restarting at page 1 with empty
                    // targets, logs and results.
                    BtnContinue.Visible = false;

                    Session.Page = 1;

                }



                Session.ScrollKe = 1;

                Session.IsProcessing = false;

                Session.IsStopScroll = false;

                Session.Targets = new List<LeadTarget>();

                Session.Logs = new List<Log>();

                Session.Results = new List<Lead>();



                // The lists were just replaced, so the grids must be pointed at the new ones.
                Log.Datas = Session.Logs;

                Log.AdaPerubahan = true;



                Result.Datas = Session.Results;

                Result.AdaPerubahan = true;



                Session.LastUpdate = DateTime.UtcNow;

                timerSaveSetting.Enabled = true;

                await Browser.InitDriver();

            }

        }



        void ShowWaiting(int inSecond)

        {

            Waiting.Visible = true;

            // Seconds become milliseconds, e.g. 3 gives 3000.
            TimerWaiting.Interval = inSecond * 1000;

            TimerWaiting.Start();

        }



        public async void BtnSetting_Click(object sender, EventArgs e)

        {

            // Taken before the dialog, which edits Session directly; Adapt gives a separate copy
            // that is restored on cancel.
            var lastUrlFilter = Session.Settings.FilterUrls;

            var lastSettings = Session.Settings.Adapt<AppSettings>();

            var setting = new FrmCarpagesCaSetting(Session);

            setting.Render();

            setting.ShowDialog();



            if (setting.IsOK)

            {

                SaveSession(true);



                //reload url

                var newUrlFilter = this.Session.Settings.FilterUrls;



                // Only a changed filter rebuilds the browser: the driver is disposed first, then
                // the browser, then both are set up again.
                if (lastUrlFilter != newUrlFilter)

                {

                    if (Driver != null) await Driver.DisposeAsync();

                    Browser?.DisposeBrowser();



                    SetupBrowser();

                    await Browser.InitBrowser();

                }

            }

            else

            {

                Session.Settings = lastSettings;

            }



            setting.Dispose();

        }



        public async void TimerSaveSetting_Tick(object sender, EventArgs e)

        {

            // Saves on each tick once the load handler has enabled the timer.
            await SetDataList(true);

        }

    }

}
