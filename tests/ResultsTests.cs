/*
 * Checks what happens to collected leads: once a run stops, the export button writes every lead to
 * an xlsx file in Exports under the test base directory, and double-clicking a row in the results
 * grid opens that lead's page in the browser.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MiniExcelLibs;
using Xunit;

namespace Obsalin.Tests
{
    public class ResultsTests
    {
        [Fact]
        public void ExportWritesEveryResultToAnXlsx()
        {
            using (var tool = new Tool())
            {
                var result = tool.Get<AxScrape>("Result");
                result.AddData(new Lead { Name = "Dealer A", Url = Tool.Url("used-cars/a1.html"), Phone = "(416) 555-0101" });
                result.AddData(new Lead { Name = "Dealer B", Url = Tool.Url("used-cars/b1.html") });
                // No run was started, so StopScrape is called directly; the test expects it to
                // show the export button.
                tool.Call("StopScrape");
                Assert.True(tool.Get<Control>("BtnExportToExcel").Visible);
                // Exports from earlier runs stay in the folder, so the file is picked by write
                // time with a second of slack; Single fails if two files match.
                var before = DateTime.Now.AddSeconds(-1);
                tool.Click("BtnExportToExcel");

                var file = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Exports")).GetFiles("Carpagesca_*.xlsx")
                    .Single(f => f.LastWriteTime >= before);
                var rows = MiniExcel.Query<Lead>(file.FullName).ToList();
                Assert.Equal(new[] { "Dealer A", "Dealer B" }, rows.Select(r => r.Name));
                Assert.Equal("(416) 555-0101", rows[0].Phone);
            }
        }

        [Fact]
        public void DoubleClickOnAResultOpensItsPage()
        {
            using (var tool = new Tool())
            {
                tool.Get<AxScrape>("Result").AddData(new Lead { Name = "Dealer B", Url = Tool.Url("used-cars/b2.html") });
                var grid = tool.Get<AxScrape>("Result").Controls.OfType<DataGridView>().Single();
                Tool.Pump(() => grid.RowCount == 1);
                // OnCellDoubleClick is protected, so it is invoked by reflection to raise
                // CellDoubleClick for cell (0, 0) without a mouse event.
                typeof(DataGridView).GetMethod("OnCellDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, 0) });
                Tool.Pump(() => tool.Browser.WebView.Source?.ToString() == Tool.Url("used-cars/b2.html"));
            }
        }
    }
}
