/*
 * Provides Tool, a fixture that opens FrmCarpagesCa against a fresh temporary SQLite file and a
 * folder of generated pages, plus the helpers tests use to reach into it. Private fields and
 * methods of the form are read and invoked by reflection, so a renamed member breaks tests at run
 * time, not at compile time. Pump runs the Windows Forms message loop until a condition holds, and
 * Wait and Answer are built on it. Answer finds and closes modal dialogs from a timer. Parallel
 * runs are off because the database path in BaseConfig is shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Obsalin;
using Sunny.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obsalin.Tests
{
    /// <summary>The tool window opened as Program opens it, on pages made here, with a database of its own.</summary>
    public sealed class Tool : IDisposable
    {
        /// <summary>
        /// A static initializer runs once per type, so every test shares the same page folder.
        /// </summary>
        public static readonly string Pages = MakePages();
        public readonly FrmCarpagesCa Form;

        public Tool(string database = null, int accountId = 1)
        {
            // Each window gets a new empty temporary file unless a test passes one in to reopen
            // stored sessions.
            BaseConfig<AppConfig>.Current.SQLiteQur = database ?? Path.GetTempFileName();
            // Installed before the form is built so awaited work started by the form resumes on
            // this thread, whose messages Pump processes.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Form = new FrmCarpagesCa(new Account { Id = accountId, Code = "test" }, new MenuHost());
            Form.Show();
            Form.Start();
            // The constructor blocks, pumping messages, until the form enables TimerWaiting; if
            // that takes over 20 seconds Pump throws TimeoutException.
            Pump(() => Get<System.Windows.Forms.Timer>("TimerWaiting").Enabled);
        }

        public AppSession Session => Get<AppSession>("Session");
        public AxBrowser Browser => Get<AxBrowser>("Browser");
        public List<Log> Logs => Get<AxLog>("Log").Datas;

        public T Get<T>(string field)
        {
            // GetField returns null for a misspelled name, which surfaces here as a
            // NullReferenceException; a wrong T gives an InvalidCastException.
            return (T)typeof(FrmCarpagesCa).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(Form);
        }

        public object Call(string method, params object[] args)
        {
            // Invoke wraps anything the method throws in a TargetInvocationException; for async
            // methods it returns the Task, which callers cast and wait on.
            return typeof(FrmCarpagesCa).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(Form, args);
        }

        public void Click(string button)
        {
            Get<Button>(button).PerformClick();
        }

        /// <summary>Refreshes "Save to list" and checks the first stored session under its Normal root.</summary>
        public TreeNode CheckFirstList()
        {
            // The root is taken before the refresh and polled afterwards, so the refresh is
            // expected to fill this same node rather than replace it.
            var normal = Get<UIComboTreeView>("SaveToList").Nodes["Normal"];
            Click("BtnRefreshList");
            Pump(() => normal.Nodes.Count > 0);
            normal.Nodes[0].Checked = true;
            return normal.Nodes[0];
        }

        /// <summary>Sets a run's waits to what a test can afford: none on a listing page, a second before the next.</summary>
        public void ShortWaits()
        {
            // Zero seconds on listing pages and one before each next page keep a multi-page run
            // inside Pump's 20-second limit.
            Session.Settings.IntervalListMin = Session.Settings.IntervalListMax = 0;
            Session.Settings.IntervalNextPageMin = Session.Settings.IntervalNextPageMax = 1;
        }

        public static string Url(string path)
        {
            return "https://carpages.ca/" + path;
        }

        public bool Logged(string text)
        {
            lock (Logs) return Logs.Any(l => l.Message.Contains(text));
        }

        /// <summary>Runs the window's messages until the condition holds.</summary>
        public static void Pump(Func<bool> until, int timeoutMs = 20000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!until())
            {
                if (DateTime.Now > end) throw new TimeoutException("The window did not get there in time.");
                // DoEvents lets the window handle navigation, timer and paint messages between
                // checks; the 10 ms sleep keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void Wait(int ms)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            // Pumping instead of sleeping lets the window keep working, such as finishing a
            // refresh, during the pause.
            Pump(() => DateTime.Now > end);
        }

        /// <summary>Answers the next modal window with result, after act has done on it what it must; gives its text.</summary>
        public static string Answer(Action open, DialogResult result, Action<Form> act = null)
        {
            string text = null;
            // A Windows Forms timer still ticks on this thread while open() sits inside a modal
            // loop, which is what lets the handler find the dialog.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The last modal form in OpenForms is taken as the newest one.
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog == null) return;
                // Stopped before act runs, so a dialog that act opens inside this one is not
                // answered by this timer too.
                timer.Stop();
                act?.Invoke(dialog);
                // Uses the private msgbox_text field when the dialog type has one and the caption
                // otherwise; if both are null the Pump below keeps waiting until it times out.
                text = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog) as string ?? dialog.Text;
                // Setting DialogResult on a modal form closes it and lets open() return.
                dialog.DialogResult = result;
            };
            timer.Start();
            open();
            Pump(() => text != null);
            return text;
        }

        public void Dispose()
        {
            // The run is stopped first, then the window is closed and its resources freed.
            Form.Stop();
            Form.Close();
            Form.Dispose();
        }

        private static string MakePages()
        {
            // A GUID-named folder under the temp path, so each test process writes its own pages.
            var root = Path.Combine(Path.GetTempPath(), "obsalin-pages-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "used-cars"));
            Directory.CreateDirectory(Path.Combine(root, "annonces", "voitures-occasion"));
            // The first listing links a1, a2 and a1 again, then a rel=next link to page2; page2
            // has no next link, so it is the last page, which RunTests rely on to check repeats
            // and the end of paging.
            File.WriteAllText(Path.Combine(root, "index.html"), "<html><body><h1>Listing 1</h1><a href='/used-cars/a1.html'>A1</a>"
                + "<a href='/used-cars/a2.html'>A2</a><a href='/used-cars/a1.html'>A1 again</a><a rel='next' href='/page2.html'>Next</a></body></html>");
            File.WriteAllText(Path.Combine(root, "page2.html"), "<html><body><h1>Listing 2</h1><a href='/used-cars/b1.html'>B1</a>"
                + "<a href='/used-cars/b2.html'>B2</a></body></html>");
            foreach (var ad in new[] { "a1", "a2", "b1", "b2" })
            {
                File.WriteAllText(Path.Combine(root, "used-cars", ad + ".html"), "<html><body><h1>Ad " + ad + "</h1></body></html>");
            }
            File.WriteAllText(Path.Combine(root, "annonces", "voitures-occasion", "index.html"), "<html><body><h1>Category</h1></body></html>");
            // The folder path is put in the process environment, not passed to the form.
            Environment.SetEnvironmentVariable("OBSALIN_PAGES", root);
            return root;
        }
    }
}
