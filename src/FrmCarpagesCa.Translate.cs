/*
 * Part of the form class that sets its captions from the current AppConfig, looks up a category
 * identifier for a category label, forwards log messages to the Log component, and releases
 * designer components on dispose. TranslateForm and AddLog both skip the Log component when it is
 * null.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;

using WebView2.DevTools.Dom;

using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

using Sunny.UI;

namespace Obsalin
{
    public partial class FrmCarpagesCa : FrmWithCallBack
    {

        string GetCategoryId(string Category)
        {
            // A category label that matches no case falls through the switch and returns this
            // starting value.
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


        public void AddLog(string Message, string Category = "Info", bool AddToDebug = true)
        {
            // The null-conditional call drops the message silently when no Log component is
            // attached.
            Log?.AddData(ToolName, Message, Category, AddToDebug);
        }

        public void TranslateForm()
        {
            // One config instance supplies every caption, so all controls show the same language
            // after a single call.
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
            btnSearch.Text = CT.Search;

            MnClearCache.Text = CT.ClearCache;
            MnTest.Text = CT.Test;

            TabProcess.Text = CT.Process;
            TabResult.Text = CT.Results;
            TabLogs.Text = CT.Logs;
            // The Log and Result components translate their own contents, and either is skipped
            // when null.
            Log?.Translate();
            Result?.Translate();
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on explicit disposal, not during finalization.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }
    }
}
