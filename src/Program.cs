using System;
using System.Dynamic;
using System.Linq;
using System.Windows.Forms;

namespace Obsalin
{
    internal static class Program
    {
        /// <summary>Opens the tool window for one account, the way the menu window opens a tool.</summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var account = new Account { Id = 1, Code = "local" };
            var tool = new FrmCarpagesCa(account, new MenuHost());
            tool.Shown += (sender, e) => tool.Start();
            tool.FormClosed += (sender, e) => tool.Stop();
            Application.Run(tool);
        }
    }

    /// <summary>The host's part: the menu window that tools report to. It accepts any call and prints it.</summary>
    public class MenuHost : DynamicObject
    {
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            Console.WriteLine("menu: {0}({1})", binder.Name, string.Join(", ", args.Select(a => a is Account account ? "account " + account.Id : a)));
            result = null;
            return true;
        }
    }
}
