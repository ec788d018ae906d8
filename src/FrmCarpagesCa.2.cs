using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;

using WebView2.DevTools.Dom;

using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

using Sunny.UI;

using Obsalin.Global;
using Obsalin.Shared;
using Obsalin.Shared.Extensions;

namespace Obsalin
{
    public partial class FrmCarpagesCa : FrmWithCallBack
    {

        string GetCategoryId(string Category)
        {
            string Result = "";
            switch (Category)
            {
                case "򳠩": Result = ""; break;
                case "▨▄▞▛▎": Result = ""; break;
                case "싪": Result = ""; break;
                case "˺ˋːˀ˛˖ʒʝʒ˷˞˗ˑˆˀ˛ˑ": Result = ""; break;
                case "芔": Result = ""; break;
                case "뼴뼲뼱": Result = ""; break;
                case "ᏟᏨᏧᎩᎦᎩᏄᏠᏧᏠ\u13FFᏨᏧ": Result = ""; break;
                case "⎟⎦⎬⎤⎺⎿⏯⎛⎽⎺⎬⎤": Result = ""; break;
            }
            return Result;
        }


        public void ShowWaiting(int inSecond)
        {
            Invoke(new Action(() => BtnProses.StartWaitingSpinner(inSecond, Translate.Tunggu, global::Obsalin.Shared.Ui.SvgPayment, ApplyStyle.Svg, WaitingStyleSize.Custom, 48, 48)));
        }
        public void AddLog(string Message, string Category = "Info", bool AddToDebug = true)
        {
            Log?.AddData(ToolName, Message, Category, AddToDebug);
        }

        public void TranslateForm()
        {
            var CT = BaseConfig<AppConfig>.Current;
            LblCategory.Text = CT.Category;
            LblLimitResults.Text = CT.LimitResults;
            LblData.Text = CT.Data;
            LblSaveToList.Text = CT.SaveToList;
            LblOptions.Text = CT.Options;

            IsDebug.Text = CT.IsDebug;
            IsLoadImages.Text = CT.IsLoadImages;

            BtnProses.Text = CT.Start;
            BtnContinue.Text = CT.Continue;
            BtnExportToExcel.Text = CT.ExportToExcel;
            BtnOtherOptions.Text = CT.OtherOptions;
            BtnActions.Text = CT.Actions;

            MnClearCache.Text = CT.ClearCache;
            MnTest.Text = CT.Test;

            TabProcess.Text = CT.Process;
            TabResult.Text = CT.Results;
            TabLogs.Text = CT.Logs;
            Log?.Translate();
            Result?.Translate();
        }

        public async void ScrollAndNextPage()
        {
            int TotalDownloadedItems = Result.Table.Rows.Count;

            if (TotalDownloadedItems < LimitResults.IntValue()) await WebView21.ExecPromiseAsync("VIEW.Auto()");
            
            if (TotalDownloadedItems < LimitResults.IntValue())
            {
                string VIEW_isLast = await WebView21.ExecPromiseAsync("VIEW.IsLast()");
                var LimitScrollDownAndNextPage = 100;

                var i = 0;
                while (VIEW_isLast == "no")
                {
                    i += 1;
                    if (i == LimitScrollDownAndNextPage) break;

                    AddLog($"[Page_{i}] Moving to Next Page..... 😅");
                    await WebView21.ClickedAsync("#paginationNext");
                    await WebView21.WaitForNextLoadPage("#paginationNext");

                    if (TotalDownloadedItems < LimitResults.IntValue()) await WebView21.ExecPromiseAsync("VIEW.Auto()");

                    VIEW_isLast = await WebView21.ExecPromiseAsync("VIEW.IsLast()");
                    if (VIEW_isLast == "yes")
                    {
                        await BtnContinue.EsperarAsync();
                        AddLog($"牙旫牙恺乕冱", "Selenium");
                        break;
                    }
                }
            }
        }
        public async Task GetList()
        {
            if (WebView21.Url != AC.XURL) await WebView21.GoAsync(AC.XURL);

            ScrollAndNextPage();

            var ListJson = await WebView21.ExecPromiseAsync("GET.ListJson()");

            var HasDownloadedItems = await WebView21.ExecPromiseAsync("GET.HasDownloadedItems()");

            var Now = Lib.Now;
            var Hari = Now.ToString("dddd");
            var Hourh = Now.ToString("HH:mm:ss");

            var DataJson = JsonLib.Parse<dynamic>(ListJson);
            var SearchId = JsonLib.GetValue(HasDownloadedItems, "id");
            var ItemsSize = JsonLib.ParseTo<int>(JsonLib.GetValue(DataJson.Input, "ItemsSize"));

            var StartR = JsonLib.ParseTo<int>(JsonLib.GetValue(DataJson.Input, "StartR"));

            for (int i = StartR; i < ItemsSize; i++)
            {
                AddLog($"[{i.ToString("N0")}/{ItemsSize.ToString("N0")}] ⌛ Collecting ...");

                var Name = JsonLib.GetString(DataJson.Contents_[i], "Name");
                var Phone = JsonLib.GetString(DataJson.Contents_[i], "Phone");
                var Category = JsonLib.GetString(DataJson.Contents_[i], "Category");
                var Location = JsonLib.GetString(DataJson.Contents_[i], "Location");
                var Email = JsonLib.GetString(DataJson.Contents_[i], "Email");
                var Address = JsonLib.GetString(DataJson.Contents_[i], "Address");
                var City = JsonLib.GetString(DataJson.Contents_[i], "City");
                var Zipcode = JsonLib.GetString(DataJson.Contents_[i], "Zipcode");
                var Country = JsonLib.GetString(DataJson.Contents_[i], "Country");

                var Lat = JsonLib.GetString(DataJson.Contents_[i], "Lat");
                var Lng = JsonLib.GetString(DataJson.Contents_[i], "Lng");

                var Gmb = JsonLib.GetString(DataJson.Contents_[i], "Gmb");

                var Website = JsonLib.GetString(DataJson.Contents_[i], "Website");
                if (Website == "") Website = JsonLib.GetString(DataJson.Contents_[i], "Wa");

                var SaveToList = JsonLib.GetString(DataJson.Contents_[i], "SaveToList");
                var ListId = ToolsLib.GetId(SaveToList);
                var CategoryId = ToolsLib.GetId(Category);

                var LimitResultsSize = LimitResults.IntValue();

                if (LimitResultsSize <= 500)
                {
                    Result.Table.Rows.Add(Category, Name, Lib.IIFString(Phone.IndexOf('-') > 0 && string.IsNullOrEmpty(Phone) == false, "'" + Phone, Phone), Email, Website, Gmb, Country, Location, Address, City, Zipcode, "https://www.google.com/maps/search/" + Lat + ", " + Lng, Hari, Hourh, Lib.Now.Date, SearchId, CategoryId, ListId, Lib.Now, Lat, Lng);
                }

                if (Result.Table.Rows.Count > LimitResults.IntValue())
                {
                    AddLog("庣椊欒橛梹攃瑲觜瓇仈倧◣≂。瑣潜兠凈傈偸彀僽凬◽嫾欥氠歘愣娿");
                    break;
                }
            }
        }

        public async void GetDetail()
        {
            BtnContinue.ShowWaiting();

            int TotalDownloadedItems = Result.Table.Rows.Count;

            ScrollAndNextPage();

            int i = 0;
            foreach (DataGridViewRow Row in Result.Table.Rows)
            {
                i += 1;
                AddLog($"[{i.ToString("N0")}/{TotalDownloadedItems.ToString("N0")}] ⌛ Retrieving ...");

                string Category = Row.Cells[0].Value.ToString();
                string Website = Row.Cells[4].Value.ToString();

                Row.Cells[20].Value = GetCategoryId(Category);

                if (Website == "")
                {
                    AddLog("Tidak Ada Website", "Track");
                    continue;
                }
                await Task.Delay(1000);
            }

            AddLog($"Semua Selesai....");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }
    }
}
