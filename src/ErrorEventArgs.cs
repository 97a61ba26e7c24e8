/*
 * Event data carrying one AlertToken, fixed at construction and read-only afterwards.
 */
using System;
namespace Com.HP.App.Alerts
{
    internal class ErrorEventArgs : EventArgs
    {
        AlertToken _token = null;

        public ErrorEventArgs(AlertToken token) : base()
        {
            _token = token;
        }

        public AlertToken Token { get { return _token; } }
    }
}
