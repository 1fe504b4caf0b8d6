namespace XAMLUtilities.ViewModel.Interfaces
{
    /// <summary>
    /// This interface represents an object that is exportable to an external file
    /// </summary>
    public interface IExportable
    {
        /// <summary>
        /// This method exports to the given filename
        /// </summary>
        void Export(string filename);

        /// <summary>
        /// Name of default filename - this is used for project Saves
        /// </summary>
        string DefaultFilename
        { get; }

        /// <summary>
        /// Default extension
        /// </summary>
        string DefaultExtension
        { get; }
    }
}
