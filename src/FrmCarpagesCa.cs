/*
 * Runs a scraping tool form that drives an embedded WebView2 browser through listing pages,
 * collects ad links as targets and keeps an AppSession saved as it goes. The constructor sets the
 * tool identity and timers, then InitTool wires the Load handler, the timer handlers and the two
 * root nodes of the save-to-list tree. Start loads the session, builds the log and result panels,
 * sets up the browser, fills the save-to-list tree through SetDataList and resumes a run if the
 * session was still processing. During a run, each finished page load calls RunScrapeAsync, and
 * CollectTargets parses the page with AngleSharp, adds new LeadTarget entries and moves to the
 * next listing page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using AngleSharp;
using AngleSharp.Html.Parser;
using AngleSharpIO = AngleSharp.Io;
using Mapster;
using Sunny.UI;
using WebView2.DevTools.Dom;

namespace Obsalin
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public partial class FrmCarpagesCa : FrmWithCallBack
	{
		public Account Account;
		public object FrmMenu;
		public int ToolId;
		public string ToolCode;
		public string ToolName;
		public string UrlUtama;
		public int CountNewMessage;
		private AxLog Log;
		private AxScrape Result;
		private AxBrowser Browser;
		private AppSession Session;
		private WebView2DevToolsContext Driver;
		private bool IsLastSessionNotCompleted;
		private bool IsApplyingStoppedState;
		private DateTime LastUpdateSession;
		private List<string> LstStr;
		private readonly HtmlParser Parser;
		private readonly System.Timers.Timer timerSaveSetting;
		private readonly System.Timers.Timer timerSaveToDb;
		private IContainer components;
		private UISplitContainer MainContainer;
		private UITabControl Tab1;
		private TabPage TabProcess;
		private TabPage TabResult;
		private TabPage TabLogs;
		private UIButton BtnProses;
		private UICheckBox IsLoadImages;
		private UIButton BtnExportToExcel;
		private UILabel LblOptions;
		private UILabel LblLimitResults;
		private UITextBox LimitResults;
		private UILabel LblData;
		private UICheckBox IsDebug;
		private UIButton BtnActions;
		private UIProcessBar Progres;
		private UIButton BtnOtherOptions;
		private UIProgressIndicator Waiting;
		private System.Windows.Forms.Timer TimerWaiting;
		private UIComboBox Category;
		private UILabel LblCategory;
		private UIButton BtnContinue;
		private UILabel LblSaveToList;
		private UIComboTreeView SaveToList;
		private UISymbolButton BtnAddList;
		private UISymbolButton BtnRefreshList;
		private UIContextMenuStrip MnActions;
		private ToolStripMenuItem MnClearCache;
		private ToolStripMenuItem MnTest;
		private UIButton btnSearch;

		public FrmCarpagesCa(Account account, dynamic frmMenu)
		{
			// Tool identity: ToolCode and ToolName seed every AppSession this form creates, and
			// UrlUtama is the base of the opening URL built in SetupBrowser.
			this.ToolId = 703;
			this.ToolCode = "xcpgc";
			this.ToolName = "CarpagesCa";
			this.UrlUtama = "https://carpages.ca";
			this.CountNewMessage = 0;
			this.IsLastSessionNotCompleted = false;
			this.LastUpdateSession = DateTime.Now;
			this.LstStr = new List<string>();
			this.Parser = new HtmlParser();
			// Both timers start disabled, and their Elapsed handlers are attached in InitTool. As
			// System.Timers.Timer they fire on pool threads, every 30 s and every 3 s once
			// enabled; Stop turns both off.
			this.timerSaveSetting = new System.Timers.Timer() { Interval = 30000d, Enabled = false };
			this.timerSaveToDb = new System.Timers.Timer() { Interval = 3000d, Enabled = false };
			this.components = null;
			// InitializeComponent has to run before InitTool, because InitTool adds nodes to the
			// designer-created SaveToList control.
			InitializeComponent();
			InitTool(account, frmMenu);
		}

		//#region Events
		private void BtnProses_Click(object sender, EventArgs e)
		{
			// One button toggles the run: it starts when idle, and otherwise stops and logs the
			// configured stop-by-user message.
			if (Session.IsProcessing == false)
			{
				StartScrape();
			}
			else
			{
				StopScrape();
				AddLog(Sunny.UI.BaseConfig<AppConfig>.Current.StopByUser, "Stop by user", true);
			}
		}

		private void BtnContinue_Click(object sender, EventArgs e)
		{
			this.Invoke(new Action(ContinueScrape));
		}

		private async void BtnAddList_Click(object sender, EventArgs e)
		{
			// With the data button present, a dialog asks for the list, given the last
			// comma-separated part of Session.Category (for "12,34" that is "34"). On OK the
			// session and schedule are saved and the tree is rebuilt.
			if (await Browser.IsObsalinDtBtnExist())
			{
				using (var frmInput = new FrmInputToList())
				{
					frmInput.CategoryId = this.Session.Category.Split(',').Last();
					frmInput.FrmMenu = FrmMenu;
					if (frmInput.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						SaveSession(false);
						SaveToMyObsaLin();
						await SetDataList();
					}
				}
			}
			else
			{
				// Otherwise Panel2 is only revealed if it is collapsed. The button's width and
				// height are captured and put back because expanding the panel can resize it.
				if (MainContainer.Panel2Collapsed)
				{
					int w = BtnAddList.Width;
					int h = BtnAddList.Height;
					SaveSession(false);
					SaveToMyObsaLin();
					MainContainer.Panel2Collapsed = false;
					BtnAddList.Width = w;
					BtnAddList.Height = h;
				}
			}
		}

		private async void BtnRefreshList_Click(object sender, EventArgs e)
		{
			await SetDataList(true);
		}

		private void BtnExportToExcel_Click(object sender, EventArgs e)
		{
			Result.ExportData("Carpagesca");
		}

		private void BtnActions_Click(object sender, EventArgs e)
		{
			BtnActions.ShowContextMenuStrip(MnActions, 0, BtnActions.Height);
		}

		private async void BtnOtherOptions_Click(object sender, EventArgs e)
		{
			Waiting.Visible = true;
			// The progress indicator stays visible only while the count is awaited, then the
			// settings dialog opens through BtnSetting_Click.
			LblData.Text = "Data: " + (await Browser.GetObsalinDataCount(Sunny.UI.BaseConfig<AppConfig>.Current.ObsaLinListEdHdgCarpagesCa));
			Waiting.Visible = false;
			BtnSetting_Click(sender, e);
		}
		//#endregion


		//#region Contextmenu
		private async void MnClearCache_Click(object sender, EventArgs e)
		{
			// Replaces the session with a fresh one that keeps only the account id. Resetting the
			// controls below raises their change handlers, so setting LimitResults to "0" also
			// sets TargetLimit to 0 and saves again.
			Session = new AppSession(ToolCode, ToolName, new AppSettings()) { AccountId = Account.Id };
			Session.Category = string.Empty;
			IsDebug.Checked = false;
			IsLoadImages.Checked = true;
			SaveSession();
			SaveToMyObsaLin();
			LimitResults.Text = "0";
			for (int i = 0; i < Category.Items.Count; i++)
			{
				if (Category.Items[i] is UITreeNode node) node.Checked = false;
			}

			Category.Text = string.Empty;
			await TryClearBrowsingData();
		}

		private void MnTest_Click(object sender, EventArgs e)
		{
		}
		//#endregion



		//#region Button Action
		private async void Category_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The checked tree nodes become the session category, which drives SetupBrowser's
			// opening URL and SetDataList's filtering.
			this.Session.Category = Category.GetTreeSelectedNodes();
			SaveSession();
		}

		private void LimitResults_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter in the limit box acts like pressing the process button, and Handled keeps the
			// key from being processed further.
			if (e.KeyCode == Keys.Enter)
			{
				e.Handled = true;
				BtnProses_Click(this, e);
			}
		}

		private void LimitResults_TextChanged(object sender, EventArgs e)
		{
			// Empty text is ignored. Non-numeric text leaves TargetLimit unchanged but still saves
			// the session.
			if (!System.String.IsNullOrEmpty(this.LimitResults.Text))
			{
				if (StringHelper.IsNumber(this.LimitResults.Text))
					Session.TargetLimit = System.Convert.ToInt32(this.LimitResults.Text);
				SaveSession();
			}
		}

		private void IsDebug_CheckedChanged(object sender, EventArgs e)
		{
			Session.IsDebug = IsDebug.Checked;
			// Browser is null until SetupBrowser has run, so before that only the session keeps
			// the flag.
			if (Browser != null) Browser.Cfg.IsDebug = IsDebug.Checked;
			SaveSession();
		}

		private void IsLoadImages_CheckedChanged(object sender, EventArgs e)
		{
			// The image setting goes only to the browser config and is not stored in the session.
			if (Browser != null) Browser.Cfg.IsAllowImages = IsLoadImages.Checked;
		}
		//#endregion



		//#region Timer
		private void TimerWaiting_Tick(object sender, EventArgs e)
		{
			// Invoke runs the hide on the UI thread that owns the indicator.
			this.Invoke(new Action(HideWaitingIndicator));
		}
		//#endregion


		//#region Browser Event
		private void OnBrowserInitiated()
		{
			try
			{
				// ApplyUrlFilter runs on the UI thread through Invoke, and any exception it raises
				// here is ignored.
				this.Invoke(new Action(ApplyUrlFilter));
			}
			catch { }
		}

		private void OnResponseFiltered(object sender, ObsalinEventArgs e)
		{
		}

		private void OnResultOpenUrl(object sender, string e)
		{
			// Lets the result panel send the embedded browser to a URL. new Uri throws if the
			// string is not a valid absolute URI.
			Browser.WebView.Source = new Uri(e);
		}
		//#endregion


		//#region Delegate
		private void OnTimerSaveToDb(Object source, EventArgs e)
		{
			try
			{
				// The timer is stopped while saving so another Elapsed cannot overlap this one,
				// and finally restarts it even when the save throws.
				this.timerSaveToDb.Stop();
				SaveToMyObsaLin();
			}
			catch { }
			finally { this.timerSaveToDb.Start(); }
		}
		//#endregion


		//#region Method
		private void SetupBrowser()
		{
			var step = 0;
			try
			{
				step = 1;
				// Per-account browser profile folder, for example PathSessions + "ab\sess5\" for
				// code "ab" and id 5.
				string sessionFolder = App.PathSessions + Account.Code + "\\sess" + this.Account.Id + "\\";
				string categoryId = GetCategoryId(Session.Category);
				// The opening page is the base URL plus "/" plus the id that GetCategoryId derives
				// from the session category.
				string url = UrlUtama + "/" + categoryId;
				var cfg = new ObsalinBrowserConfig
				{
					SessionFolder = sessionFolder,
					OpeningUrl = url,
					AutoInitBrowser = false,
					AutoInitDriver = false,
					AutoOpenDevTools = false,
					IsAllowImages = IsLoadImages.Checked,
					DeleteFolderBeforeStart = false,
					IsDebug = IsDebug.Checked
				};

				Browser = new AxBrowser(cfg);
				// The step counter records how far setup got, so the log shows whether
				// construction (1), event wiring (2) or adding the control (3) failed.
				step = 2;
				Browser.BrowserInitiated += OnBrowserInitiated;
				Browser.BrowserReady += OnBrowserReady;
				Browser.DriverInitiated += OnDriverInitiated;
				Browser.ResponseFiltered += OnResponseFiltered;
				// Every navigation stores the current URL in Session.OpeningUrl through
				// OnUrlChanged.
				Browser.WebView.SourceChanged += (sender, e) => OnUrlChanged(sender, Browser.WebView.Source.ToString());
				step = 3;
				MainContainer.Panel1.Controls.Add(Browser.WebView);
			}
			catch (Exception e)
			{
				AddLog(string.Format("Setup Bowser: {0} - {1}", step, e.Message), "E", true);
			}
		}

		private void StopScrape()
		{
			// Running ApplyStoppedState through Invoke lets background code, such as
			// CollectTargets' error path, stop the run.
			this.Invoke(new Action(ApplyStoppedState));
		}

		public async void SaveSession(bool SaveData = false)
		{
			// Only when asked does the session take the result JSON and count from the result
			// panel.
			if (SaveData)
			{
				this.Session.Data = Result.GetResultsJson();
				Session.CountData = this.Result.CountData;
			}

			// When not processing, the session is marked with status 2 and SessLastProceed is
			// reset. IsApplyingStoppedState keeps this from starting another stop while one is
			// being applied.
			if (!Session.IsProcessing)
			{
				this.Session.StatusCode = 2;
				Session.SessLastProceed = 0;
				if (!IsApplyingStoppedState) StopScrape();
			}

			// The UTC timestamp is refreshed only while SessLastProceed is 0 or less, and the
			// counter then becomes at least 1. After a stop, for example, 0 becomes 1 with a new
			// time.
			if (Session.SessLastProceed <= 0)
			{
				this.Session.SessLastUTC = DateTime.UtcNow;
				Session.SessLastProceed++;
			}

			this.Session.CountNewMessages = CountNewMessage;
			// Being async void, this method cannot be awaited by callers, who continue before the
			// write completes.
			await ObsalinHelper.AddOrUpdateToAppsSession(this.Session);
		}

		public async void SaveToMyObsaLin()
		{
			// The schedule record is built from the whole current session and written through
			// ObsalinHelper.
			await ObsalinHelper.AddOrUpdateToMyObsaLinSchedule(new MyObsaLinSchedule(Session));
		}

		public async Task SetDataList(bool CallFromRefresh = false)
		{
			bool isBtnExist = await Browser.IsObsalinDtBtnExist();
			// && binds tighter than ||, so this branch runs when the session is already linked to
			// a schedule, or on a refresh while the data button exists. Otherwise the local
			// records for the category are listed below.
			if (Session.MyObsaLinId > 0 || CallFromRefresh && isBtnExist)
			{
				// The local AppsSession table is emptied first and then refilled from the server
				// list.
				await SQLite.DeleteAllAsync<AppsSession>(BaseConfig<AppConfig>.Current.SQLiteQur);
				long myObsaLinId = 0;
				if (Session.MyObsaLinId > 0) myObsaLinId = Session.MyObsaLinId;
				var lstAplSes = await Server.ObsalinServer.ListAll(AppsSession.Fields.Code.ToString(),
					Sunny.UI.BaseConfig<AppConfig>.Current.ToolCode, myObsaLinId, this.Session.Category,
					isBtnExist);

				// For an unlinked session, a refresh keeps it unlinked. Otherwise it takes the id,
				// status and time of the first server record.
				if (Session.MyObsaLinId <= 0)
				{
					if (CallFromRefresh)
					{
						Session.MyObsaLinId = 0;
					}
					else
					{
						if (isBtnExist)
						{
							Session.MyObsaLinId = lstAplSes.First().MyObsaLinId;
							Session.StatusCode = lstAplSes.First().StatusCode;
							Session.SessLastUTC = lstAplSes.First().UTC;
						}
					}
				}

				foreach (var recAplSes in lstAplSes)
				{
					//Premium
					if (recAplSes.MyObsaLinId > 0)
					{
						// On refresh, records with a negative StsNoId are deleted from the server
						// and the local store and skipped, and the rest take their own schedule id
						// as StsNoId. Otherwise StsNoId is 0 for the current session's record and
						// 1 for the others.
						if (CallFromRefresh)
						{
							if (recAplSes.StsNoId < 0)
							{
								await Server.ObsalinServer.DeleteBy(MyObsaLinSchedule.Fields.Id.ToString(), recAplSes.MyObsaLinId, recAplSes.TlName);
								await SQLite.DeleteByIdAsync<AppsSession>(recAplSes.MyObsaLinId, Sunny.UI.BaseConfig<AppConfig>.Current.SQLiteQur);
								continue;
							}

							recAplSes.StsNoId = recAplSes.MyObsaLinId;
						}
						else
						{
							recAplSes.StsNoId = recAplSes.MyObsaLinId == Session.MyObsaLinId ? 0 : 1;
						}

						// The full schedule is fetched and mapped with Mapster. Status, category,
						// time and id are then set explicitly before the row is inserted or
						// replaced locally.
						var recMnbSchd = await Server.ObsalinServer.Get<MyObsaLinSchedule>(recAplSes.MyObsaLinId, recAplSes.TlName);
						var recAppsSession = recMnbSchd.Adapt<AppsSession>();
						recAppsSession.StatusCode = recMnbSchd.StatusCode;
						recAppsSession.Category = recMnbSchd.Category;
						recAppsSession.SessLastUTC = recMnbSchd.SessLastUTC;
						recAppsSession.MyObsaLinId = recAplSes.MyObsaLinId;
						await SQLite.InsertOrReplaceAsync(recAppsSession);
					}

					//Free
					else
					{
						// A free record in the current category is deleted locally on refresh and
						// saved otherwise. Records in other categories are always saved.
						recAplSes.StsNoId = recAplSes.MyObsaLinId == Session.MyObsaLinId ? 0 : 1;
						if (recAplSes.CatId == this.Session.Category)
						{
							if (CallFromRefresh)
							{
								await SQLite.DeleteByIdAsync<AppsSession>(recAplSes.MyObsaLinId, Sunny.UI.BaseConfig<AppConfig>.Current.SQLiteQur);
							}
							else
							{
								await ObsalinHelper.AddOrUpdateToAppsSession(recAplSes);
							}
						}
						else
						{
							await ObsalinHelper.AddOrUpdateToAppsSession(recAplSes);
						}
					}
				}

				// The tree is changed inside Invoke because this method resumes after awaits that
				// may not be on the UI thread.
				this.Invoke(new Action(() =>
				{
					// Session.Sessions is split into entries for other categories, which are
					// dropped, and entries for the current category, which are shown under the
					// schedule root.
					var lstRemove = this.Session.Sessions.FindAll(r => this.Session.Category != r.CategoryId);
					var lstInsert = Session.Sessions.FindAll(r => this.Session.Category == r.CategoryId);
					// With no entries in the current category, the schedule root is emptied so no
					// stale nodes remain.
					if (0 == lstInsert.Count)
					{
						int idx = this.SaveToList.Nodes.IndexOfKey(SaveMenu.Obsalin.ToString());
						if (idx > -1)
						{
							var snt = this.SaveToList.Nodes[idx];
							snt.Nodes.Clear();
						}
					}

					if (lstRemove.Count > 0)
					{
						for (int i = lstRemove.Count - 1; i >= 0; i--)
						{
							var mnbSchd = lstRemove[i];
							this.Session.Sessions.Remove(mnbSchd);
						}
					}

					if (lstInsert.Count > 0)
					{
						int idx = this.SaveToList.Nodes.IndexOfKey(SaveMenu.Obsalin.ToString());
						if (idx > -1)
						{
							var snt = this.SaveToList.Nodes[idx];
							snt.Nodes.Clear();
							for (int i = 0; i < lstInsert.Count; i++)
							{
								var mnbSchd = lstInsert[i];
								// Node Name holds the schedule id as text, so a node is checked
								// when Session.ListIds contains that id. Type marks the current
								// session's record.
								UITreeNode tn = new UITreeNode();
								tn.Name = mnbSchd.MyObsaLinId.ToString();
								tn.Text = mnbSchd.FlNaCoId;
								tn.RightText = mnbSchd.SchName;
								tn.Type = mnbSchd.StsNoId == 0;
								tn.Checked = this.Session.ListIds.Contains(tn.Name);
								// The icon is 1 for StsNoId 1. Otherwise it is 0 when TlName
								// equals TlOwnSch and 2 for any other name, so a current record
								// owned by TlOwnSch gets 0.
								tn.ImageIndex = mnbSchd.StsNoId == 1 ? 1 : Sunny.UI.BaseConfig<AppConfig>.Current.TlOwnSch == mnbSchd.TlName ? 0 : 2;
								if (!this.Session.Sessions.Contains(mnbSchd)) this.Session.Sessions.Add(mnbSchd);
								snt.Nodes.Add(tn);
								snt.Expand();
							}
						}
					}

					// Clears Session.Data once the list has been rebuilt.
					this.Session.Data = string.Empty;
				}));
			}
			else
			{
				// Unlinked path: local records for the category fill the Normal root. Here node
				// Name is TlName, so ListIds is matched against names rather than ids.
				var dt = await Server.ObsalinServer.ListAll<AppsSession>(AppsSession.Fields.CatId.ToString(), this.Session.Category, Sunny.UI.BaseConfig<AppConfig>.Current.SQLiteQur);
				this.Invoke(new Action(() =>
				{
					var st = this.SaveToList.Nodes.IndexOfKey(SaveMenu.Normal.ToString());
					if (st > -1)
					{
						var snt = this.SaveToList.Nodes[st];
						snt.Nodes.Clear();
						for (int i = 0; i < dt.Count; i++)
						{
							var recAplSes = dt[i];
							recAplSes.StsNoId = recAplSes.MyObsaLinId == Session.MyObsaLinId ? 0 : 1;
							UITreeNode tn = new UITreeNode();
							tn.Name = recAplSes.TlName;
							tn.Text = recAplSes.FlNaCoId;
							tn.RightText = recAplSes.SchName;
							tn.Type = recAplSes.StsNoId == 0;
							tn.Checked = this.Session.ListIds.Contains(tn.Name);
							// The icon is 1 for StsNoId 1 and 1 for an own schedule, so only other
							// names with StsNoId 0 get 0.
							tn.ImageIndex = recAplSes.StsNoId == 1 ? 1 : Sunny.UI.BaseConfig<AppConfig>.Current.TlOwnSch == recAplSes.TlName ? 1 : 0;
							snt.Nodes.Add(tn);
							snt.Expand();
						}
					}
				}));
			}
		}

		public async void Start()
		{
			// Everything below runs only if the session initialises for this account with the
			// configured cookies. On false the form keeps its bare state.
			if (await Session.InitalSession(Account.Id, Sunny.UI.BaseConfig<AppConfig>.Current.CpCaAccountCookies))
			{
				LblCategory.Font = UIFontStyle.Bold.ToFont(11);
				LblSaveToList.Font = UIFontStyle.Bold.ToFont(11);

				// Log and Result are wired to this form's callbacks before they join their tabs,
				// and Result is given Session.Results as its data.
				Log = new AxLog();
				Log.AddLog = AddLog;
				Log.Start();
				Result = new AxScrape(Session.Category);
				Result.AddLog = AddLog;
				Result.StopScrape = StopScrape;
				Result.OpenUrl = OnResultOpenUrl;
				Result.SaveSession = SaveSession;
				Result.Datas = Session.Results;
				Result.AdaPerubahan = true;
				this.Result.Start();
				TabLogs.Controls.Add(Log);
				TabResult.Controls.Add(Result);
				// The session is saved before SetupBrowser, which reads Session.Category for the
				// opening URL.
				SaveSession();
				SetupBrowser();
				// Setting these controls raises their change handlers, which save the session
				// again.
				LimitResults.Text = Session.TargetLimit.ToString();
				IsDebug.Checked = Session.IsDebug;
				Session.LastVersion = App.UI.VersionNumber;
				// The list buttons stay disabled while a run is in progress.
				LinkDisabled(Session.IsProcessing);
				await SetDataList();
				if (Session.IsProcessing) StartScrape();
				this.TimerWaiting.Start();
			}
		}

		public void Stop()
		{
			// Marks the run stopped before tearing down. The null-conditional calls cover a Start
			// that returned early and never created these objects.
			Session.IsProcessing = false;
			this.timerSaveSetting.Enabled = false;
			this.timerSaveToDb.Enabled = false;
			this.Log?.Stop();
			Result?.Stop();
			Driver?.DisposeAsync();
			Browser?.DisposeBrowser();
		}

		public void ResetCount()
		{
			CountNewMessage = 0;
		}

		private void InitTool(Account account, object frmMenu)
		{
			this.Account = account;
			this.FrmMenu = frmMenu;
			// This first session has no AccountId set here; MnClearCache sets it when it rebuilds
			// the session.
			this.Session = new AppSession(ToolCode, ToolName, new AppSettings());
			this.Load += FrmCarpagesCa_Load;
			this.timerSaveSetting.Elapsed += TimerSaveSetting_Tick;
			this.timerSaveToDb.Elapsed += OnTimerSaveToDb;
			// The two roots are keyed by SaveMenu names, and SetDataList finds them by IndexOfKey,
			// so the keys must stay the same.
			this.SaveToList.Nodes.Add(new UITreeNode { Name = SaveMenu.Normal.ToString(), Text = SaveMenu.Normal.ToString() });
			this.SaveToList.Nodes.Add(new UITreeNode { Name = SaveMenu.Obsalin.ToString(), Text = SaveMenu.Obsalin.ToString() });
			// Registering the form lets it take part in app-wide translation, and TranslateForm
			// applies the current language now.
			App.TranslateForms.Add(this);
			TranslateForm();
		}

		private void LinkDisabled(bool disabled)
		{
			this.BtnAddList.Enabled = !disabled;
			this.BtnRefreshList.Enabled = !disabled;
		}

		private void OnUrlChanged(object sender, string url)
		{
			Session.OpeningUrl = url;
		}

		private void OnDriverScriptNotify(object sender, ScriptNotifyEventArgs e)
		{
			if (Session.IsDebug) AddLog(e.Value, "Script", true);
		}

		/// <summary>A listing page loaded during the list phase of a run: the next step of the list phase.</summary>
		private void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
		{
			// A non-empty LastProcess limits this to loads that belong to a run already under way.
			if (e.IsLoaded && Session.IsProcessing && !string.IsNullOrEmpty(Session.LastProcess)) RunScrapeAsync();
		}

		/// <summary>
		/// Takes a LeadTarget for each ad link of the loaded listing page not yet taken, up to TargetLimit;
		/// while more are wanted, follows the page's next link after a random IntervalNextPage wait. True
		/// when the list phase is over and the details come next.
		/// </summary>
		private async Task<bool> CollectTargets()
		{
			try
			{
				// Waits a random IntervalListMin..IntervalListMax seconds, then checks
				// IsProcessing again because the user may stop the run during the wait.
				await Task.Delay(new RandomGenerator().RandomNumber(Session.Settings.IntervalListMin, Session.Settings.IntervalListMax) * 1000);
				if (!Session.IsProcessing) return false;
				// The HTML is parsed from the driver, and the page URL is kept to turn relative
				// hrefs into absolute ones.
				var page = Parser.ParseDocument(await Driver.GetContentAsync());
				var pageUrl = Browser.WebView.Source;
				this.Progres.Visible = true;
				this.Progres.Maximum = Session.TargetLimit;
				// Ad links are anchors whose href contains "/used-cars/", with the rel=next
				// pagination link excluded.
				foreach (var link in page.QuerySelectorAll("a[href*='/used-cars/']:not([rel=next])"))
				{
					// With TargetLimit 0 the loop breaks at once, because 0 >= 0, and the method
					// returns true with no targets.
					if (Session.Targets.Count >= Session.TargetLimit) break;
					var url = new Uri(pageUrl, link.GetAttribute("href")).ToString();
					// Skips URLs already taken or already in the results, so revisiting a page
					// adds no duplicates.
					if (Session.Targets.Any(t => t.Url == url) || Result.Datas.Any(l => l.Url == url)) continue;
					Session.Targets.Add(new LeadTarget { Name = link.TextContent.Trim(), Url = url });
					AdvanceProgress();
				}

				AddLog(string.Format("Page {0}: {1}/{2}", Session.Page, Session.Targets.Count, Session.TargetLimit), "List", true);
				// The next page comes from either an anchor or a link element with rel=next. When
				// neither exists, the list phase ends.
				var next = page.QuerySelector("a[rel=next], link[rel=next]")?.GetAttribute("href");
				if (Session.Targets.Count >= Session.TargetLimit || next == null) return true;
				int delaySec = new RandomGenerator().RandomNumber(Session.Settings.IntervalNextPageMin, Session.Settings.IntervalNextPageMax);
				ShowWaiting(delaySec);
				await Task.Delay(delaySec * 1000);
				// Only a run that is still active moves on. It increments Page, and the new page's
				// load raises OnLoadingStateChanged again, while this call returns false.
				if (Session.IsProcessing)
				{
					Session.Page++;
					await Browser.NavigateToAsync(new Uri(pageUrl, next).ToString());
				}
			}
			catch (Exception ex)
			{
				// Any failure is logged with the page number and message through the ErrorScraping
				// format, then the run is stopped and false is returned.
				AddLog(string.Format(Sunny.UI.BaseConfig<AppConfig>.Current.ErrorScraping, Session.Page, ex.Message), "List", true);
				StopScrape();
			}

			return false;
		}
		//#endregion
	}
}
