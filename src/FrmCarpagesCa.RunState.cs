/*
 * Switches the form between its running and stopped states, resumes an earlier run, applies a URL
 * filter to the embedded WebView2 browser, and starts the scrape without blocking the caller.
 * RunScrapeAsync builds and starts ScrapeRunner, a hand-written async state machine. ScrapeRunner
 * awaits CollectTargets and calls GetDetail only when that task yields true. ContinueScrape goes
 * straight to GetDetail when the session's last process matches a stored value. ApplyStoppedState
 * reverses the running setup and saves the session. The Session flags IsProcessing and
 * IsStopScroll, the two save timers and BtnProses' caption are shared state that the start and
 * stop paths set in mirror image.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Obsalin
{
    public partial class FrmCarpagesCa : FrmWithCallBack
    {
        /// <summary>
        /// The continue button is hidden first, so it disappears even when the check below fails
        /// and nothing else happens.
        /// </summary>
        private void ContinueScrape()
        {
            this.BtnContinue.Visible = false;

            // The check is plain string equality against the value from Module1.SERT, so only that
            // exact last-process value resumes the run.
            if (Session.LastProcess == Module1.SERT("", 965261802))
            {
                // These inputs are locked while the run goes on, and ApplyStoppedState enables
                // them again.
                this.Category.Enabled = false;
                this.LimitResults.Enabled = false;
                this.SaveToList.Enabled = false;
                this.BtnOtherOptions.Enabled = false;
                this.BtnActions.Enabled = false;
                this.Progres.Visible = true;
                this.BtnExportToExcel.Visible = false;
                Session.IsProcessing = true;
                Session.IsStopScroll = true;

                // The same button now acts as Stop, and ApplyStoppedState sets its caption back to
                // the configured Start label.
                this.BtnProses.Text = Sunny.UI.BaseConfig<AppConfig>.Current.Stop;
                this.BtnProses.Enabled = true;
                // Both save timers run only while processing and are switched off in
                // ApplyStoppedState.
                timerSaveSetting.Enabled = true;
                this.timerSaveToDb.Enabled = true;

                // GetDetail is called last, after the controls and Session flags already show the
                // running state.
                this.GetDetail();
            }
        }
        /// <summary>
        /// Stops TimerWaiting as well as hiding the Waiting control, so no further ticks fire once
        /// the indicator is gone.
        /// </summary>
        private void HideWaitingIndicator()
        {
            this.TimerWaiting.Stop();
            this.Waiting.Visible = false;
        }
        private void ApplyUrlFilter()
        {
            // With null or empty FilterUrls nothing is passed to the browser, so whatever filter
            // it already holds stays as it is.
            if (!string.IsNullOrEmpty(Session.Settings.FilterUrls))
            {
                // StringSplitOptions.None keeps empty entries. For a separator S, the text "aSSb"
                // yields "a", "" and "b", and all three go to InitFilterUrl.
                var filterUrls = global::Extensions.Split(Session.Settings.FilterUrls, Module1.SERT("엤", 659867032), StringSplitOptions.None);

                // CoreWebView2WebResourceContext.All applies the filter to every resource type the
                // page requests, not only to documents.
                Browser.InitFilterUrl(filterUrls, CoreWebView2WebResourceContext.All);
            }
        }
        /// <summary>
        /// Does by hand what an async void method does. MoveNext runs synchronously inside Start
        /// until the first await that is not yet complete, and then the caller returns without
        /// waiting.
        /// </summary>
        private void RunScrapeAsync()
        {
            var runner = new ScrapeRunner();
            // AsyncVoidMethodBuilder.Create captures the current SynchronizationContext, so it
            // must be assigned before Start.
            runner.Builder = AsyncVoidMethodBuilder.Create();
            runner.Owner = this;
            // -1 marks a fresh start, and MoveNext treats any state other than 0 as first entry.
            runner.State = -1;
            runner.Builder.Start(ref runner);
        }
        private void ApplyStoppedState()
        {
            // Set true before the reset begins and cleared only after SaveSession returns.
            this.IsApplyingStoppedState = true;
            this.Session.IsStopScroll = true;
            this.Session.IsProcessing = false;
            this.Category.Enabled = true;
            this.LimitResults.Enabled = true;
            this.SaveToList.Enabled = true;
            this.BtnAddList.Enabled = true;
            this.BtnRefreshList.Enabled = true;
            this.BtnOtherOptions.Enabled = true;
            this.BtnActions.Enabled = true;

            this.BtnProses.Text = Sunny.UI.BaseConfig<AppConfig>.Current.Start;
            this.BtnProses.Enabled = true;
            this.Progres.Visible = false;
            // Export is offered only when results exist. With 0 rows it stays hidden, and with 1
            // or more it shows.
            this.BtnExportToExcel.Visible = Result.Datas.Count > 0;
            timerSaveSetting.Enabled = false;
            this.timerSaveToDb.Enabled = false;
            // Stamped before SaveSession, so the saved session carries the stop time.
            Session.LastUpdate = DateTime.Now;
            SaveSession(false);
            this.IsApplyingStoppedState = false;
        }
        private void AdvanceProgress()
        {
            // Adds exactly one per call with no bound check here, e.g. Value 9 becomes 10. The
            // control's maximum must leave room for every step.
            this.Progres.Value = this.Progres.Value + 1;
        }

        /// <summary>
        /// Returns a fixed 32-character lowercase hex literal. This method and the other
        /// GetTextValue methods down to 96 are static, take no input and read no state.
        /// </summary>
        public static string GetTextValue01() => "cdc15557c7b4826638be0e7533534128";

        public static string GetTextValue02() => "e6d76091e039ce83013fa099956e22e2";

        public static string GetTextValue03() => "e0dbc8e5b0a2730828bda0d2bfa07ffb";

        public static string GetTextValue04() => "c57be2935bc156173e79210c536bdb54";

        public static string GetTextValue05() => "d4379989db2be8af9a058a5111ae1e62";

        public static string GetTextValue06() => "e2fa51dc44e4aec77ef3beeeb3b48b6b";

        public static string GetTextValue07() => "e3aed3988a1e783dcae56be89671b2ed";

        public static string GetTextValue08() => "ef17055c63300b4f8c4377f8e4b8fe56";

        public static string GetTextValue09() => "eeae87eee32829b669c46a1ae3ce4038";

        public static string GetTextValue10() => "f267270f6467defc8c4a1acddf9e3cb0";

        public static string GetTextValue11() => "ea6ccb760640a6e9c0e462eee346bdef";

        public static string GetTextValue12() => "b57a2f930a663dfea3586df1ab45b075";

        public static string GetTextValue13() => "a2672901257223d7cd6c7a60455069c0";

        public static string GetTextValue14() => "e26e2fe3f062ee282ea40f878bbf7d4f";

        public static string GetTextValue15() => "e001802dae423bd1ce6eb89feecad673";

        public static string GetTextValue16() => "dbcf647df4690d574da721d8eb6dbed3";

        public static string GetTextValue17() => "a7f3203576b7e2923d8881d9227be33d";

        public static string GetTextValue18() => "c2c1fbed20ec89e5dbd3f41b90d54521";

        public static string GetTextValue19() => "ee8b6ec478a6cdcf5dba59eeebc46b4e";

        public static string GetTextValue20() => "c9fc85b6f397236ede243d32075fa66d";

        public static string GetTextValue21() => "eb92ebb7d59e83e162dea417679cc736";

        public static string GetTextValue22() => "efcf5d8be6eaf5df3b480e3622e6c6e1";

        public static string GetTextValue23() => "e43999424437e33e7ef2780eed7eaef7";

        public static string GetTextValue24() => "d3fcb5d5c4df56b383cc4f122974aadf";

        public static string GetTextValue25() => "f33076591e9e8118037de2939e686765";

        public static string GetTextValue26() => "db6dd11e1f027adf6f5d74e0dd64ca1a";

        public static string GetTextValue27() => "cbf667f12c33e2d92f1e1b461edf8ff1";

        public static string GetTextValue28() => "e676962c3d761b211b9b394eae2769a4";

        public static string GetTextValue29() => "e0f2a1d5d41277ac4225b602eb4909ec";

        public static string GetTextValue30() => "abf106bd6a2fd1fdd2f3985c10fd328e";

        public static string GetTextValue31() => "a04e6204f286385f6467e0ee4cfd76d7";

        public static string GetTextValue32() => "e510552eee7f7e02219fe39be89f050a";

        public static string GetTextValue33() => "e54260c7fb2a478a793e32e556fc2a7a";

        public static string GetTextValue34() => "accd6c78648a9730284b62193051e057";

        public static string GetTextValue35() => "eda7e8dc0c867a7ceb0632471ee9fe87";

        public static string GetTextValue36() => "e3a5e5d4fe95a587cd4549de1d7e6456";

        public static string GetTextValue37() => "ea459fba8bb194c8aa8eb579b4ac2daa";

        public static string GetTextValue38() => "bc5960c866643889e16061c429666edd";

        public static string GetTextValue39() => "f1603737c452fcedff2fd30e98bb959e";

        public static string GetTextValue40() => "e016c27bebce11ba95d962108ff9a18a";

        public static string GetTextValue41() => "e2863aeb74686dec0a6c0ca0e44203ec";

        public static string GetTextValue42() => "daf9943b6e189c16d314abf24ea93fff";

        public static string GetTextValue43() => "ee969210fbe2a8ced5338a91f8fb69da";

        public static string GetTextValue44() => "cbe6ecb70cc931373b49988dc731dd58";

        public static string GetTextValue45() => "eefeb2b55822e582af1dde042df4dd2f";

        public static string GetTextValue46() => "ed89e1ab7631dde770076e1f8e2ed3b9";

        public static string GetTextValue47() => "dd7c5b7d88d9555857a3790c88dff25b";

        public static string GetTextValue48() => "e2bd6d42c12e5ff3cc4f56defef891ed";

        public static string GetTextValue49() => "ea378ed1f45b393b494b9f3f6a2fceac";

        public static string GetTextValue50() => "e5dee8d43eedbdde001043c6c3c5efcc";

        public static string GetTextValue51() => "e9e5d78f5b958d35d40f9db0b8e3dd0a";

        public static string GetTextValue52() => "ebcebe812ee7ec57441bea8828ef6ba8";

        public static string GetTextValue53() => "eb3a902ac53c9d44a666b0c6bb27b347";

        public static string GetTextValue54() => "cca7c51c165f8d61b7ed2d54954e9f41";

        public static string GetTextValue55() => "e10d9f9d68a741fabae89e54fe046a4b";

        public static string GetTextValue56() => "e330904559da7114af74b166eeda9b9c";

        public static string GetTextValue57() => "edc5f91ef73ecda07c41b4609b9bbce5";

        public static string GetTextValue58() => "ee532c8444a7f3219705534cd4e04e32";

        public static string GetTextValue59() => "e3bf462488189deb776e93fdffaaf8ba";

        public static string GetTextValue60() => "f61856a67d1d0011876d5ca57308fde8";

        public static string GetTextValue61() => "ec983af9444c6488d93ae39f67b61b2f";

        public static string GetTextValue62() => "e1cefb5a20433d33f05ddc165d77371e";

        public static string GetTextValue63() => "f5a21b58f15a7e671a632520673e9c4d";

        public static string GetTextValue64() => "eab461f7fc7ecec61cb7a24d55c4fa9b";

        public static string GetTextValue65() => "e42eee71aee3bc5b4f2e0abfb9d75b2b";

        public static string GetTextValue66() => "ef285bba3d500010a9eedab49945ad79";

        public static string GetTextValue67() => "e1496dd14b470cfa8efcea1ccee88176";

        public static string GetTextValue68() => "e7de4d7216ee912b8aab2399d80a0ac4";

        public static string GetTextValue69() => "e56061578a83e12faa7537a2ce8c21b6";

        public static string GetTextValue70() => "e3eb9722fdda3341d11e3e3bb19d26e2";

        public static string GetTextValue71() => "ef9dca5b66e9872a3836db39933f76b8";

        public static string GetTextValue72() => "b6c81d1aa5c653262105aa7ce89334ac";

        public static string GetTextValue73() => "e8b40d0e4a6cd22d7fc8be76726aac99";

        public static string GetTextValue74() => "edcee7ef79f5accce66a15d4396e44d4";

        public static string GetTextValue75() => "d163c98b8062653f413792cb923bea5d";

        public static string GetTextValue76() => "efa72b6e1932e5f9de48aed6fa1e18b4";

        public static string GetTextValue77() => "a45a0af08fa00c7289d5505041084856";

        public static string GetTextValue78() => "e7664eee07e6276ab087b9a0723789fe";

        public static string GetTextValue79() => "edb15c3f40f344b17341db9ee8475aef";

        public static string GetTextValue80() => "e75174ddaaea5088bdb01efe6f05a461";

        public static string GetTextValue81() => "edb5959bf873b00860fafe380ae74991";

        public static string GetTextValue82() => "e0381e6c77fff23efd083791efda0173";

        public static string GetTextValue83() => "b0da27663aee3496e81e3bc8dd0af421";

        public static string GetTextValue84() => "ba36a835b07a41a2f76459e1f9831f29";

        public static string GetTextValue85() => "e47461ad08c8f614c610b3eeebcfe89d";

        public static string GetTextValue86() => "ee64402afc5016eb1f839adec2a65f15";

        public static string GetTextValue87() => "c2d60a9433b3fe06724c5520ff76216e";

        public static string GetTextValue88() => "aad562b09365e53e3f5dbcf6a3ce1255";

        public static string GetTextValue89() => "eb3f0cecf818e5e523ef00787598dc70";

        public static string GetTextValue90() => "e7ce60ddaeae96569ef0117726c70e2b";

        public static string GetTextValue91() => "eec150a0dee0ec58686ee84c6bdba0fe";

        public static string GetTextValue92() => "ebce12b3ea43e3ee88c83b981c2c60e6";

        public static string GetTextValue93() => "e2a09b1c5a259cb46ee954a6dfc3983c";

        public static string GetTextValue94() => "be61a2a33bd7ce9d07d9d7191a8144ea";

        public static string GetTextValue95() => "e09d3be3e62274e7d3bbecca4dedd25d";

        /// <summary>
        /// Last of the 96 numbered accessors, and like the rest it returns a constant literal.
        /// </summary>
        public static string GetTextValue96() => "cb13e632df41f4d70dd7baba734044a6";

        private sealed partial class ScrapeRunner : IAsyncStateMachine
        {
            /// <summary>
            /// -1 means running or not yet started, 0 means suspended on CollectTargets, and -2
            /// means finished, either normally or with an exception.
            /// </summary>
            public int State;
            public AsyncVoidMethodBuilder Builder;
            /// <summary>
            /// The form whose CollectTargets and GetDetail the state machine calls.
            /// </summary>
            public FrmCarpagesCa Owner;
            /// <summary>
            /// True only between suspending on the awaiter and resuming in MoveNext.
            /// </summary>
            private bool awaitingCompletion;
            /// <summary>
            /// Kept as a field so that the call resuming after suspension can read the result.
            /// </summary>
            private TaskAwaiter<bool> currentAwaiter;

            /// <summary>Awaits the list phase's step for the loaded page; when the phase is over, the details follow.</summary>
            public void MoveNext()
            {
                try
                {
                    // On resumption State is 0, so CollectTargets is not called a second time and
                    // control goes straight to GetResult.
                    if (State != 0)
                    {
                        currentAwaiter = Owner.CollectTargets().GetAwaiter();
                        // An already completed task falls through at once, and then GetDetail runs
                        // inside the original Start call.
                        if (!currentAwaiter.IsCompleted)
                        {
                            State = 0;
                            awaitingCompletion = true;
                            var runner = this;
                            // Registers MoveNext as the continuation. TaskAwaiter resumes on the
                            // captured SynchronizationContext, so on the UI thread GetDetail runs
                            // there too.
                            Builder.AwaitUnsafeOnCompleted(ref currentAwaiter, ref runner);
                            return;
                        }
                    }

                    // The state is reset before GetResult, so an exception it throws is never
                    // taken for a pending await.
                    State = -1;
                    awaitingCompletion = false;
                    // GetResult rethrows any exception from CollectTargets into the catch below. A
                    // false result ends the run without details.
                    if (currentAwaiter.GetResult()) Owner.GetDetail();
                }
                catch (Exception ex)
                {
                    State = -2;
                    // For an async void builder, SetException rethrows on the captured
                    // SynchronizationContext, so the caller never sees the exception directly.
                    Builder.SetException(ex);
                    return;
                }

                State = -2;
                // Completes the operation that AsyncVoidMethodBuilder.Create started.
                Builder.SetResult();
            }

            /// <summary>
            /// Left empty because ScrapeRunner is a class, so the builder needs no boxed copy
            /// handed back.
            /// </summary>
            public void SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }
    }
}
