/*
 * Signature for handlers receiving NotificationEventArgs, following the standard sender-and-args
 * event pattern.
 */
namespace Com.HP.App.Alerts
{
    internal delegate void NotificationDelegate(object sender, NotificationEventArgs e);
}
