using System;
using System.Drawing;
using System.Windows.Forms;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit.HPDevice;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// The popup of one printer alert. Closing it sets AlertCallbackState and raises
    /// PopupCallBackEvent.
    /// </summary>
    public class LEDMPopupAlert : Form
    {
        protected AlertState _alertCallbackState;
        protected int _snoozeDelayTime;

        public event PopupCallBackHandler PopupCallBackEvent;

        public LEDMPopupAlert()
        {
            _alertCallbackState = AlertState.Close;
            _snoozeDelayTime = -1;
        }

        public AlertState AlertCallbackState { get { return _alertCallbackState; } }

        /// <summary>
        /// The hours the user chose to snooze the alert for, or -1 when not snoozed.
        /// </summary>
        public int SnoozeDelayTime()
        {
            return _snoozeDelayTime;
        }

        protected void OnPopupCallBack(AlertState state)
        {
            _alertCallbackState = state;
            if (PopupCallBackEvent != null)
            {
                PopupCallBackEvent(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The popup of a printer or supplies alert.
    /// </summary>
    public class LEDMPopupAlertCL20 : LEDMPopupAlert
    {
        public LEDMPopupAlertCL20(AlertInfo info, Image deviceImage, bool customImage, Bitmap severityIcon, ClientDevice device, SuppliesStatusArrayProcessor ssap)
        {
            Text = info.FriendlyName;
        }
    }
}
