/*
 * Popup callback signature, shaped like EventHandler but a distinct, incompatible type.
 */
using System;

namespace Com.HP.App.Alerts
{
    public delegate void PopupCallBackHandler(object sender, EventArgs e);
}
