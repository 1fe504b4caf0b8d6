namespace XAMLUtilities.ViewModel.Interfaces
{
    /// <summary>
    /// Represents an item of data in the model.
    /// </summary>
    public interface IDataItem
    {
        /// <summary>
        /// Each data item has an ID that is supposed to be unique among other referenced items in the model.
        /// </summary>
        string ID { get; set; }
    }
}
