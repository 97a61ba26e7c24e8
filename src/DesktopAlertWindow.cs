using System;
using System.Drawing;
using System.Windows.Forms;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit.HPDevice;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// A desktop window showing one alert, with its severity icon; Close closes it.
    /// </summary>
    public class DesktopAlertWindow : Form
    {
        public DesktopAlertWindow(AlertInfo info, Bitmap image, ClientDevice device)
        {
            FlowLayoutPanel panel = AlertView.Build(this, info, null, image);
            AcceptButton = AlertView.AddButton(panel, "Close", new EventHandler(OnClose));
        }

        void OnClose(object sender, EventArgs e)
        {
            Close();
        }
    }
}
