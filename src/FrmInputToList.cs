/*
 * Takes a list name and, on OK, first asks the list service for the next Id in the TlOwnSch list,
 * then stores a schedule under that Id. Id and MyObsaLinId share that one number, and the typed
 * name goes into both FlNaCoId and SchName.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Obsalin.ListService;
using Sunny.UI;

namespace Obsalin
{
    /// <summary>Takes a list's name; on OK the list is added for the category at the list service.</summary>
    public class FrmInputToList : UIEditForm
    {
        public string CategoryId;
        public object FrmMenu;
        private readonly UITextBox ListName = new UITextBox { Location = new Point(20, 50), Size = new Size(300, 29) };

        public FrmInputToList()
        {
            Text = BaseConfig<AppConfig>.Current.SaveToList;
            ClientSize = new Size(340, 150);
            Controls.Add(ListName);
            btnOK.Click += BtnOK_Click;
        }

        private async void BtnOK_Click(object sender, EventArgs e)
        {
            var config = BaseConfig<AppConfig>.Current;
            // Awaited before saving because the new schedule's key comes from this call.
            var id = await ListServer.NextIdAsync(config.TlOwnSch);
            await ObsalinHelper.AddOrUpdateToMyObsaLinSchedule(new MyObsaLinSchedule
            {
                Id = id,
                MyObsaLinId = id,
                Code = config.ToolCode,
                Category = CategoryId,
                CategoryId = CategoryId,
                SessLastUTC = DateTime.UtcNow,
                FlNaCoId = ListName.Text,
                SchName = ListName.Text,
                TlName = config.TlOwnSch
            });
        }
    }
}
