/*
 * Outcomes a checker-spot request can be in, Requesting through Unknown.
 */
namespace Com.HP.App.Alerts
{
    public enum CheckerSpotRequestStatus
    {
        Requesting,
        Completed,
        Error,
        Timeout,
        Aborted,
        Unknown
    }
}
