/*
 * Handles the search click by saving the chosen category in the session, building a listing URL
 * from its id, and navigating the browser there, logging any error with the step reached.
 */
using System;

namespace Obsalin
{
    public partial class FrmCarpagesCa : FrmWithCallBack
    {
        private async void btnSearch_Click(object sender, EventArgs e)
        {
            // Records the last step started so the log shows where a failure occurred; a throw
            // inside GetCategoryId logs step 2.
            int stepIndex = 0;
            try
            {
                stepIndex = 1;
                Session.Category = Category.Text;
                stepIndex = 2;
                string categoryId = GetCategoryId(Session.Category);
                stepIndex = 3;
                string url = UrlUtama + "/annonces/voitures-occasion/"+ categoryId;
                stepIndex = 4;
                if (Browser != null)
                {
                    // Stops any page load in progress before starting and awaiting the new
                    // navigation.
                    Browser.WebView.Stop(); await Browser.NavigateAndWaitAsync(url, 30000);
                }
            }
            catch (Exception ex)
            {
                // In an async void handler, an exception not caught here would escape the event
                // handler.
                AddLog(string.Format("Error line: {0} - {1}", stepIndex, ex.Message), $"Proses {nameof(btnSearch)}_Click", true);
            }
        }
    }

}
