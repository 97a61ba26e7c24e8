namespace Com.HP.App.Alerts
{
 	/// <summary>
    /// State of alert dialog box.
    /// </summary>
    public enum AlertState
    {
        /// <summary>
        /// Close is first and so is the default value.
        /// </summary>
        Close,

        ocvInit,
        ocvAcknowledge,
        ocvAuthenticate,
        ocvCancel
    }
}
