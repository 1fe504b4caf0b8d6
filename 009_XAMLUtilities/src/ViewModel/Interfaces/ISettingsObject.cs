namespace XAMLUtilities.ViewModel.Interfaces
{
    /// <summary>
    /// This interface is implemented by objects that represent program settings
    /// </summary>
    public interface ISettingsObject
    {
        /// <summary>
        /// This field represents the single setting name used to save this object
        /// </summary>
        string SettingName
        { get; set; }
    }
}
