using System;
using System.Drawing;
using System.Windows.Forms;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit.HPDevice;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// The popup of one printer alert. Its OK sets AlertCallbackState and raises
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
    /// The popup of a printer or supplies alert: the alert, a snooze choice and OK. OK hides the
    /// popup, so that a snoozed alert can be shown again when it is due.
    /// </summary>
    public class LEDMPopupAlertCL20 : LEDMPopupAlert
    {
        static readonly string[] SnoozeChoices = { "Do not remind me", "Remind me in 1 hour", "Remind me in 4 hours", "Remind me in 24 hours" };
        /// <summary>
        /// The hours of each snooze choice; -1 is no snooze.
        /// </summary>
        static readonly int[] SnoozeHours = { -1, 1, 4, 24 };

        ComboBox _snooze;

        public LEDMPopupAlertCL20(AlertInfo info, Image deviceImage, bool customImage, Bitmap severityIcon, ClientDevice device, SuppliesStatusArrayProcessor ssap)
        {
            FlowLayoutPanel panel = AlertView.Build(this, info, deviceImage, severityIcon);
            ControlBox = false;
            _snooze = new ComboBox();
            _snooze.DropDownStyle = ComboBoxStyle.DropDownList;
            _snooze.Width = 200;
            _snooze.Items.AddRange(SnoozeChoices);
            _snooze.SelectedIndex = 0;
            panel.Controls.Add(_snooze);
            AcceptButton = AlertView.AddButton(panel, "OK", new EventHandler(OnOk));
        }

        void OnOk(object sender, EventArgs e)
        {
            _snoozeDelayTime = SnoozeHours[_snooze.SelectedIndex];
            Hide();
            OnPopupCallBack(AlertState.Close);
        }
    }
}
