using System.Drawing;
using Sunny.UI;

namespace Obsalin
{
    /// <summary>The tool windows' base: a page with a loading mark in its title band until the tool is ready.</summary>
    public class FrmWithCallBack : UIPage
    {
        public readonly UIProgressIndicator PopLoading;

        public FrmWithCallBack()
        {
            PopLoading = new UIProgressIndicator
            {
                Size = new Size(28, 28),
                Location = new Point(8, 4)
            };
            Controls.Add(PopLoading);
        }
    }
}
