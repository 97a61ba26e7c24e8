/*
 * Master-switch event data with one read-only info string; the constructor's argument replaces the
 * empty default, null included.
 */
using System;
namespace Com.HP.App.Alerts
{
    internal class MasterSwitchEventArgs : EventArgs
    {
        string _info = "";

        public MasterSwitchEventArgs(string info)
            : base()
        {
            _info = info;
        }

        public string Info
        {
            get { return _info; }
        }
    }
}
