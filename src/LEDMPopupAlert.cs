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

    /// <summary>
    /// The popup of a cartridge-protection alert.
    /// </summary>
    public class LEDMPopupAlertOCV : LEDMPopupAlert
    {
        SuppliesStatusArrayProcessor _suppliesStatus;

        public LEDMPopupAlertOCV(AlertInfo info, Image deviceImage, bool customImage, Bitmap severityIcon, ClientDevice device, SuppliesStatusArrayProcessor ssap)
        {
            Text = info.FriendlyName;
            _suppliesStatus = ssap;
        }

        public SuppliesStatusArrayProcessor SuppliesStatus
        {
            get { return _suppliesStatus; }
            set { _suppliesStatus = value; }
        }

        public void DisplayInfoWait(OcvAgent agent)
        {
        }

        public void OCVAuthenticatedWithRisks(string offer)
        {
        }

        public void OCVAuthenticatedGenuine(string offer)
        {
        }

        public void OCVAuthenticationError(bool communicationError)
        {
        }
    }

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

    /// <summary>
    /// Asks for the printer's password.
    /// </summary>
    public class PasswordForm : Form
    {
        string _password;

        public PasswordForm(ClientDevice device)
        {
            Text = device.FriendlyName;
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
    }
}
