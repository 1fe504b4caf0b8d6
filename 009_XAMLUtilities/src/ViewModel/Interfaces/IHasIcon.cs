using System.Windows.Media;

namespace XAMLUtilities.ViewModel.Interfaces
{
    /// <summary>
    /// This interface is implemented by objects that contain an icon.
    /// </summary>
    public interface IHasIcon
    {
        /// <summary>
        /// Visual summarizing the function of this type.
        /// </summary>
        object Icon
        { get; set; }
    }
}
