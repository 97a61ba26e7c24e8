using System;
using System.Drawing;
using System.Windows.Forms;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit.HPDevice;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// A desktop window showing one alert.
    /// </summary>
    public class DesktopAlertWindow : Form
    {
        public DesktopAlertWindow(AlertInfo info, Bitmap image, ClientDevice device)
        {
            Text = info.FriendlyName;
        }
    }
}
