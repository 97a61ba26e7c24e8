using System;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// Data of a notification event.
    /// </summary>
    internal class NotificationEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Carries how a verification request ended.
    /// </summary>
    public class CheckerSpotReplyEventArgs : EventArgs
    {
        CheckerSpotRequestStatus _replyStatus;

        public CheckerSpotReplyEventArgs(CheckerSpotRequestStatus status)
        {
            _replyStatus = status;
        }

        public CheckerSpotRequestStatus ReplyStatus { get { return _replyStatus; } }
    }

    /// <summary>
    /// One Model element of the alert event ignore codes.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class AlertEventIgnoreCodesModel
    {
    }
}
