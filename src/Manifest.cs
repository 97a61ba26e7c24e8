namespace Com.HP.App.HPTools.Preferences
{
    /// <summary>
    /// The product manifest values, read from the settings file.
    /// </summary>
    public static class Manifest
    {
        public static string OCV_Checkerspot_URL
        {
            get { return global::Com.HP.App.HPAppTools.Preferences.GetValue("OCV_Checkerspot_URL") as string; }
        }
    }
}
