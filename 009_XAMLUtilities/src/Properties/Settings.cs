namespace XAMLUtilities.Properties
{
    /// <summary>
    /// The library's user settings. Runtime settings (window placement, PersistentSetting
    /// properties) are added to it through the provider of HiddenInfoPopups.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection HiddenInfoPopups
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["HiddenInfoPopups"])); }
            set { this["HiddenInfoPopups"] = value; }
        }
    }
}
