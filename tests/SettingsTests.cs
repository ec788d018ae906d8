/*
 * Checks the settings dialog. OK stores the edits, keeps the password encrypted and shows it
 * decrypted when the dialog opens again, and replaces the browser when URL filters change. Reset
 * refills the defaults, and emptied wait boxes take default values on OK. A wait too large for its
 * field keeps the dialog open with a warning, and Cancel drops all edits. Each dialog is driven
 * inside Tool.Answer, whose callback runs while the dialog is modal.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Obsalin.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void OkKeepsTheSettingsWithTheEncryptedPasswordAndRestartsTheBrowserForNewFilters()
        {
            using (var tool = new Tool())
            {
                var browser = tool.Browser;
                Tool.Answer(() => tool.Click("BtnOtherOptions"), DialogResult.OK, dialog =>
                {
                    Field<TextBox>(dialog, "Username").Text = "joe";
                    Field<TextBox>(dialog, "Password").Text = "secret";
                    // Index 2 of the list is expected to be the (XXX) XXX-XXXX pattern asserted
                    // below.
                    Field<ComboBox>(dialog, "PhoneFormat").SelectedIndex = 2;
                    Field<TextBox>(dialog, "FilterPhoneInitial").Text = "416, 905";
                    // The info label is expected to follow the filter text as it changes, before
                    // OK is pressed.
                    Assert.StartsWith("416", Field<Label>(dialog, "FilterPhoneInitialInfo").Text);
                    Field<TextBox>(dialog, "IntervalDetailMin").Text = "2";
                    Field<TextBox>(dialog, "FilterUrls").Text = "*blocked*";
                    Field<Button>(dialog, "btnOK").PerformClick();
                });

                var settings = tool.Session.Settings;
                Assert.Equal("joe", settings.Username);
                // The stored value differs from what was typed while the reopened dialog shows the
                // plain text, so it is encrypted on save and decrypted on load.
                Assert.NotEqual("secret", settings.Password);
                Assert.Equal("(XXX) XXX-XXXX", settings.PhoneFormat);
                // The spaces after commas are removed on save.
                Assert.Equal("416,905", settings.FilterPhoneInitial);
                Assert.Equal(2, settings.IntervalDetailMin);
                Assert.Equal("*blocked*", settings.FilterUrls);
                // A new filter gives a new browser object; waiting for CoreWebView2 makes sure it
                // is ready before the dialog opens again.
                Assert.NotSame(browser, tool.Browser);
                Tool.Pump(() => tool.Browser.WebView.CoreWebView2 != null);

                string password = null;
                Tool.Answer(() => tool.Call("BtnSetting_Click", null, EventArgs.Empty), DialogResult.Cancel,
                    dialog => password = Field<TextBox>(dialog, "Password").Text);
                Assert.Equal("secret", password);
            }
        }

        [Fact]
        public void ResetShowsTheDefaultsAndEmptyWaitsTakeOkDefaults()
        {
            using (var tool = new Tool())
            {
                tool.Session.Settings.IntervalListMax = 9;
                Tool.Answer(() => tool.Call("BtnSetting_Click", null, EventArgs.Empty), DialogResult.OK, dialog =>
                {
                    // Until Reset is pressed the box shows the session's value, not the default.
                    Assert.Equal("9", Field<TextBox>(dialog, "IntervalListMax").Text);
                    Field<Button>(dialog, "BtnReset").PerformClick();
                    Assert.Equal("5", Field<TextBox>(dialog, "IntervalListMax").Text);
                    Field<TextBox>(dialog, "IntervalNextPageMin").Text = "";
                    Field<TextBox>(dialog, "IntervalDetailMax").Text = "";
                    Field<Button>(dialog, "btnOK").PerformClick();
                });
                Assert.Equal(5, tool.Session.Settings.IntervalListMax);
                // The emptied boxes take these values on OK: 10 for the next-page minimum and 5
                // for the detail maximum.
                Assert.Equal(10, tool.Session.Settings.IntervalNextPageMin);
                Assert.Equal(5, tool.Session.Settings.IntervalDetailMax);
            }
        }

        [Fact]
        public void AWaitTooLargeKeepsTheDialogOpenWithAWarningAndCancelDiscardsEveryEdit()
        {
            using (var tool = new Tool())
            {
                Tool.Answer(() => tool.Call("BtnSetting_Click", null, EventArgs.Empty), DialogResult.Cancel, dialog =>
                {
                    Field<ComboBox>(dialog, "PhoneFormat").SelectedIndex = 2;
                    Field<CheckBox>(dialog, "IsSaveOnlyHasPhone").Checked = true;
                    Field<TextBox>(dialog, "IntervalNextPageMin").Text = "7";
                    // The value does not fit in an int, which is expected to give a warning
                    // instead of an exception.
                    Field<TextBox>(dialog, "IntervalDetailMax").Text = "99999999999";
                    // The warning is modal inside the settings dialog, so a nested Answer closes
                    // it; the outer timer has already stopped and cannot pick it up.
                    var warning = Tool.Answer(() => Field<Button>(dialog, "btnOK").PerformClick(), DialogResult.OK);
                    Assert.Contains("too large", warning);
                    // DialogResult still None means OK did not close the dialog.
                    Assert.Equal(DialogResult.None, dialog.DialogResult);
                });

                var settings = tool.Session.Settings;
                Assert.Equal("", settings.PhoneFormat);
                Assert.False(settings.IsSaveOnlyHasPhone);
                // Cancel restores the earlier values, including the next-page wait of 1 that was
                // edited to 7.
                Assert.Equal(1, settings.IntervalNextPageMin);
            }
        }

        private static T Field<T>(Form dialog, string name)
        {
            // Walks up the base types because GetField does not return private fields declared on
            // a base class, even with NonPublic.
            for (var type = dialog.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(dialog);
            }
            // A name found on no type in the chain throws, carrying that name.
            throw new ArgumentException(name);
        }
    }
}
