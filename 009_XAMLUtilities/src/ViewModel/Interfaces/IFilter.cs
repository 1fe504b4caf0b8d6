using System;
using System.ComponentModel;

namespace XAMLUtilities.ViewModel.Interfaces
{
    /// <summary>
    /// This interface is implemented by objects that provide a filter predicate.
    /// </summary>
    public interface IFilter : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns a function that filters based on this in the current filter.
        /// </summary>
        Predicate<object> GetFilter();

        /// <summary>
        /// Clears any applied selections.
        /// </summary>
        void Clear();
    }
}
