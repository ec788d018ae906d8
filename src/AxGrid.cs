/*
 * Keeps a list of items and shows it in a read-only grid, with the newest row scrolled into view.
 * Callers on any thread add or clear items under a lock on Datas and set AdaPerubahan. Once Start
 * runs, a 500 ms timer on the UI thread calls ShowDatas. When the flag is set, ShowDatas binds a
 * copy of the list, relabels the columns from AppConfig texts and scrolls to the last row. AxLog
 * builds timestamped log rows. AxScrape keeps leads: it opens a lead's Url on double-click,
 * exports to Excel or JSON, and asks for a session save after each refresh that showed a change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MiniExcelLibs;
using Newtonsoft.Json;
using Sunny.UI;

namespace Obsalin
{
    /// <summary>
    /// A list and the grid that shows it, newest last. Adding marks AdaPerubahan; while started, a timer
    /// shows the list again when it is marked.
    /// </summary>
    public class AxGrid<T> : UserControl
    {
        public Action<string, string, bool> AddLog;
        /// <summary>
        /// Every read or write here locks on this list, so writer threads and the timer's copy
        /// never overlap.
        /// </summary>
        public List<T> Datas = new List<T>();
        /// <summary>
        /// Set by each add or clear and cleared by ShowDatas, so many adds between two ticks cost a
        /// single rebind.
        /// </summary>
        public bool AdaPerubahan;
        protected readonly DataGridView Grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells
        };
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so ShowDatas may touch Grid; at 500 ms the
        /// grid rebinds at most twice a second.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 500 };

        public AxGrid()
        {
            Dock = DockStyle.Fill;
            Controls.Add(Grid);
            timer.Tick += (s, e) => ShowDatas();
        }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        public void AddData(T item)
        {
            lock (Datas) Datas.Add(item);
            AdaPerubahan = true;
        }

        public void ClearData()
        {
            lock (Datas) Datas.Clear();
            AdaPerubahan = true;
        }

        /// <summary>Each column whose property has a text of the same name in AppConfig takes that text.</summary>
        public void Translate()
        {
            foreach (DataGridViewColumn column in Grid.Columns)
            {
                // Only AppConfig properties of type string are used; a column with no matching
                // property keeps its header, while a Category column takes AppConfig.Category.
                var text = typeof(AppConfig).GetProperty(column.DataPropertyName);
                if (text?.PropertyType == typeof(string)) column.HeaderText = (string)text.GetValue(BaseConfig<AppConfig>.Current);
            }
        }

        protected virtual void ShowDatas()
        {
            if (!AdaPerubahan) return;
            // Cleared before rebinding, so an item added during the rebind sets the flag again and
            // is shown on the next tick.
            AdaPerubahan = false;
            try
            {
                // Binds a snapshot taken under the lock, so later adds never change the list the
                // grid is reading.
                lock (Datas) Grid.DataSource = Datas.ToList();
                // Runs after binding because a new DataSource regenerates the columns with
                // property names as headers.
                Translate();
                if (Grid.RowCount > 0) Grid.FirstDisplayedScrollingRowIndex = Grid.RowCount - 1;
            }
            catch (Exception ex)
            {
                // Failures of the rebind go to the log as category "E" and are not written to
                // debug output.
                AddLog?.Invoke(ex.Message, "E", false);
            }
        }
    }

    public class AxLog : AxGrid<Log>
    {
        public void AddData(string tool, string message, string category, bool addToDebug)
        {
            AddData(new Log { Time = DateTime.Now, Tool = tool, Category = category, Message = message });
            if (addToDebug) App.Debug(message, category);
        }
    }

    public class AxScrape : AxGrid<Lead>
    {
        public readonly string Category;
        public Action StopScrape;
        public Action<bool> SaveSession;
        public EventHandler<string> OpenUrl;

        public AxScrape(string category)
        {
            Category = category;
            Grid.CellDoubleClick += (s, e) =>
            {
                // RowIndex -1 is the header row; other rows are bound to a Lead from the snapshot,
                // so its Url is the one shown.
                if (e.RowIndex >= 0) OpenUrl?.Invoke(this, ((Lead)Grid.Rows[e.RowIndex].DataBoundItem).Url);
            };
        }

        public int CountData
        {
            get { return Datas.Count; }
        }

        public string GetResultsJson()
        {
            // Serialized under the lock so a concurrent add cannot break the enumeration.
            lock (Datas) return JsonConvert.SerializeObject(Datas);
        }

        /// <summary>Writes every result to an .xlsx named after name and the time, in Exports beside the program.</summary>
        public string ExportData(string name)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Exports");
            Directory.CreateDirectory(folder);
            // The name has one-second resolution, so two exports with the same name in the same
            // second write the same path.
            var path = Path.Combine(folder, string.Format("{0}_{1:yyyyMMdd_HHmmss}.xlsx", name, DateTime.Now));
            lock (Datas) MiniExcel.SaveAs(path, Datas.ToList());
            AddLog?.Invoke(BaseConfig<AppConfig>.Current.ExportToExcel + ": " + path, "Export", true);
            return path;
        }

        /// <summary>Shown results are saved with the session.</summary>
        protected override void ShowDatas()
        {
            // Read before the base call clears the flag, so a save is asked for only after a tick
            // that rebound the grid.
            var changed = AdaPerubahan;
            base.ShowDatas();
            if (changed) SaveSession?.Invoke(true);
        }
    }
}
