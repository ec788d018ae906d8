/*
 * A settings dialog loads an AppSession's AppSettings into its controls, lets the user edit them
 * and writes them back to the same session object. Load fills the controls through SetCfg and only
 * then sets SdhInit, so the change handlers that call SetFilterPhoneInitial stay idle while SetCfg
 * is filling the fields. Some handlers write to Session.Settings as soon as a control changes,
 * while btnOK_Click copies the remaining fields and converts the interval texts to integers.
 * TranslateForm sets every caption from the current AppConfig, and SetFilterPhoneInitial builds
 * the preview label from the phone format and the initial-digit list.
 */
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Obsalin
{
    public partial class FrmCarpagesCaSetting : UIEditForm
    {
        /// <summary>
        /// Shared with the rest of the program: several handlers below write straight into
        /// Session.Settings, so an edit can take effect before OK is pressed.
        /// </summary>
        private AppSession Session;
        /// <summary>
        /// Stays false until Load has run SetCfg, so the TextChanged and SelectedIndexChanged
        /// events raised while filling the controls do not rebuild the preview.
        /// </summary>
        private bool SdhInit;

        private System.ComponentModel.IContainer components = null;

        private Sunny.UI.UITabControl Tab1;
        private System.Windows.Forms.TabPage TabOptions;
        private System.Windows.Forms.TabPage TabFilters;
        private Sunny.UI.UITextBox FilterUrls;
        private Sunny.UI.UILabel LblFilterUrls;
        private Sunny.UI.UILabel LblSecond1;
        private Sunny.UI.UITextBox IntervalListMin;
        private Sunny.UI.UILabel LblIntervalList;
        private Sunny.UI.UILabel uiLabel11;
        private Sunny.UI.UITextBox IntervalListMax;
        private Sunny.UI.UILabel uiLabel7;
        private Sunny.UI.UITextBox IntervalNextPageMax;
        private Sunny.UI.UILabel LblSecond2;
        private Sunny.UI.UITextBox IntervalNextPageMin;
        private Sunny.UI.UILabel LblIntervalNextPage;
        private Sunny.UI.UILabel uiLabel1;
        private Sunny.UI.UITextBox IntervalDetailMax;
        private Sunny.UI.UILabel LblSecond3;
        private Sunny.UI.UITextBox IntervalDetailMin;
        private Sunny.UI.UILabel LblIntervalDetail;
        private Sunny.UI.UISymbolButton BtnReset;
        private Sunny.UI.UITextBox Password;
        private Sunny.UI.UILabel LblPassword;
        private Sunny.UI.UITextBox Username;
        private Sunny.UI.UILabel LblUsername;
        private Sunny.UI.UILabel LblLogin;
        private Sunny.UI.UILabel LblInterval;
        private Sunny.UI.UILabel LblOptions;
        private Sunny.UI.UICheckBox IsSaveOnlyHasPhone;
        private Sunny.UI.UILabel FilterPhoneInitialInfo;
        private Sunny.UI.UITextBox FilterPhoneInitial;
        private Sunny.UI.UILabel LblPhoneFormat;
        private Sunny.UI.UILabel LblFilterPhoneInitial;
        private Sunny.UI.UIComboBox PhoneFormat;

        public FrmCarpagesCaSetting(AppSession session)
        {
            InitializeComponent();
            Session = session;

            TabOptions.BackColor = this.BackColor;
            TabFilters.BackColor = this.BackColor;

            // The form is registered before its first translation, so it is in App.TranslateForms
            // before TranslateForm runs.
            App.TranslateForms.Add(this);
            TranslateForm();
        }

        private void PhoneFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This write happens even during SetCfg, including when Reset selects the default
            // format.
            Session.Settings.PhoneFormat = PhoneFormat.Text;
            if (SdhInit) SetFilterPhoneInitial();
        }

        private void FrmCarpagesCaSetting_Load(object sender, EventArgs e)
        {
            // The order matters: SetCfg fires change events, and SdhInit must still be false while
            // it does.
            this.SetCfg(this.Session.Settings);
            SdhInit = true;
            SetFilterPhoneInitial();
        }

        private void BtnReset_Click(object sender, EventArgs e)
        {
            // With SdhInit already true, this also rebuilds the preview and writes the default
            // phone format, phone filter and checkbox state straight into the session, before OK
            // is pressed.
            this.SetCfg(new AppSettings());
        }

        private void IsSaveOnlyHasPhone_CheckedChanged(object sender, EventArgs e)
        {
            Session.Settings.IsSaveOnlyHasPhone = IsSaveOnlyHasPhone.Checked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Records how far the method got (0, 2 or 3) so the log line shows which stage threw.
            int errStep = 0;
            try
            {
                Session.Settings.PhoneFormat = PhoneFormat.Text;
                Session.Settings.FilterPhoneInitial = FilterPhoneInitial.Text;
                errStep = 2;
                // Blank interval boxes get defaults before conversion; for example, an empty list
                // minimum becomes "1" and is stored as 1. Text that is not a number, or one too
                // large for an int, makes Convert.ToInt32 throw.
                if (IntervalListMin.Text == "") IntervalListMin.Text = "1";
                if (IntervalListMax.Text == "") IntervalListMax.Text = "3";
                if (IntervalNextPageMin.Text == "") IntervalNextPageMin.Text = "10";
                if (IntervalNextPageMax.Text == "") IntervalNextPageMax.Text = "20";
                if (IntervalDetailMin.Text == "") IntervalDetailMin.Text = "3";
                if (IntervalDetailMax.Text == "") IntervalDetailMax.Text = "5";
                if (StringHelper.Right(FilterUrls.Text, 1) == "xxx")
                    FilterUrls.Text = StringHelper.Left(FilterUrls.Text, FilterUrls.Text.Length - 1);
                errStep = 3;
                // Values assigned before a conversion throws keep their new values in the session.
                Session.Settings.Username = Username.Text;
                Session.Settings.Password = Password.Text.EncryptRSA("");
                Session.Settings.IsSaveOnlyHasPhone = IsSaveOnlyHasPhone.Checked;
                Session.Settings.IntervalListMin = Convert.ToInt32(IntervalListMin.Text);
                Session.Settings.IntervalListMax = Convert.ToInt32(IntervalListMax.Text);
                Session.Settings.IntervalNextPageMin = Convert.ToInt32(IntervalNextPageMin.Text);
                Session.Settings.IntervalNextPageMax = Convert.ToInt32(IntervalNextPageMax.Text);
                Session.Settings.IntervalDetailMin = Convert.ToInt32(IntervalDetailMin.Text);
                Session.Settings.IntervalDetailMax = Convert.ToInt32(IntervalDetailMax.Text);
                Session.Settings.FilterUrls = FilterUrls.Text;
                Session.LastUpdate = System.DateTime.Now;
            }
            catch (Exception ex)
            {
                App.Debug(string.Format("btnOK_Click({0}): {1}", errStep, ex.Message), "ERR");
                this.ShowWarningDialog(ex.Message, false);
                // Resets the form's dialog result so the dialog stays open after the warning.
                this.DialogResult = DialogResult.None;
            }
        }

        private void FilterPhoneInitial_TextChanged(object sender, EventArgs e)
        {
            if (SdhInit) SetFilterPhoneInitial();
        }

        public void SetCfg(AppSettings cfg)
        {
            Username.Text = cfg.Username;
            // Cleared first so a config with no stored password shows an empty field rather than
            // the previous one.
            Password.Text = "";
            FilterPhoneInitial.Text = cfg.FilterPhoneInitial;
            PhoneFormat.SelectedIndex = PhoneFormat.FindStringExact(cfg.PhoneFormat);
            // Only a non-empty stored password is decrypted for display; btnOK_Click encrypts it
            // again when saving.
            if (!string.IsNullOrEmpty(cfg.Password)) Password.Text = cfg.Password.DecryptRSA("");
            IsSaveOnlyHasPhone.Checked = cfg.IsSaveOnlyHasPhone;
            IntervalListMin.Text = cfg.IntervalListMin.ToString();
            IntervalListMax.Text = cfg.IntervalListMax.ToString();
            IntervalNextPageMin.Text = cfg.IntervalNextPageMin.ToString();
            IntervalNextPageMax.Text = cfg.IntervalNextPageMax.ToString();
            IntervalDetailMin.Text = cfg.IntervalDetailMin.ToString();
            IntervalDetailMax.Text = cfg.IntervalDetailMax.ToString();
            FilterUrls.Text = cfg.FilterUrls;
        }

        public void TranslateForm()
        {
            // Several controls share one entry: the form title, the Options tab and LblOptions all
            // use t.Options, and the three seconds labels all use t.Seconds.
            var t = BaseConfig<AppConfig>.Current;
            this.Text = t.Options;
            TabOptions.Text = t.Options;
            TabFilters.Text = t.Filters;

            LblLogin.Text = t.Login;
            LblUsername.Text = t.Username;
            LblPassword.Text = t.Password;
            LblOptions.Text = t.Options;
            IsSaveOnlyHasPhone.Text = t.IsSaveOnlyHasPhone;
            LblInterval.Text = t.Interval;
            LblIntervalList.Text = t.GetList;
            LblIntervalNextPage.Text = t.NextPage;
            LblIntervalDetail.Text = t.GetDetail;
            LblSecond1.Text = t.Seconds;
            LblSecond2.Text = t.Seconds;
            LblSecond3.Text = t.Seconds;
            LblFilterUrls.Text = t.FilterBlockedUrls;

            BtnReset.Text = t.ResetDefault;
        }

        /// <summary>
        /// Builds the preview label from the phone format and the comma-separated initial digits.
        /// For example, "6 1,62" is cut to "61,62" and split into "61" and "62". Each part becomes
        /// the extracted prefix plus the part plus a fixed suffix, and the parts are joined with a
        /// fixed separator. Spaces are removed and the result is saved to the session each time
        /// this runs.
        /// </summary>
        public void SetFilterPhoneInitial()
        {
            var result = "";
            try
            {
                // Writing the stripped text back can raise TextChanged again, which calls this
                // method a second time with text that has no spaces left.
                FilterPhoneInitial.Text = FilterPhoneInitial.Text.Replace(" ", "");
                Session.Settings.FilterPhoneInitial = FilterPhoneInitial.Text;
                if (!string.IsNullOrEmpty(PhoneFormat.Text) && !string.IsNullOrEmpty(FilterPhoneInitial.Text))
                {
                    var formatFull = PhoneFormat.Text;
                    // The prefix is the part of the selected format that StringHelper.GetBetween
                    // returns for these two fixed markers.
                    var formatPre = StringHelper.GetBetween(formatFull, "+31 (0)12-", "\\{7}");
                    if (!string.IsNullOrEmpty(FilterPhoneInitial.Text))
                    {
                        // StringSplitOptions.None keeps empty entries, so a trailing comma adds an
                        // item made of only the prefix and suffix.
                        var nos = FilterPhoneInitial.Text.Split(",", StringSplitOptions.None);
                        var list = new List<string>();
                        foreach (var no in nos)
                            list.Add(formatPre + no + "ᵜᵜ");
                        result = String.Join("ⶆⶊ", list);
                    }
                }
            }
            catch (Exception ex)
            {
                App.Debug("SetFilterPhoneInitial()" + ex.Message, "웨웨웨웨웨");
            }
            // Runs even when a check fails or an exception is caught; result is then empty and the
            // label shows only the arrow and the PhoneInitial text.
            FilterPhoneInitialInfo.Text = result + " → " + Sunny.UI.BaseConfig<AppConfig>.Current.PhoneInitial;
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the controls are released through
            // base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
