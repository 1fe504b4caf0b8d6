using System.Collections.Generic;
using System.Windows.Documents;
using XAMLUtilities.OwnedObjects.Interfaces;
using System.ComponentModel;

namespace XAMLUtilities.UIHelpers.Interfaces
{
    /// <summary>
    /// Represents an object that can use a <see cref="SummaryOptions"/> object to create a list of <see cref="Block"/> containing useful summary information about the implementing object.
    /// </summary>
    public interface ICreateSummary : IOwnedObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Creates the summary.
        /// </summary>
        /// <param name="options">Options with which to generate the summary</param>
        /// <returns>A collection of produced blocks</returns>
        IEnumerable<Block> CreateSummary(SummaryOptions options);
    }
}
