using System.Windows;

namespace XAMLUtilities.TextSerialization.Interfaces
{
    /// <summary>
    /// This interface represents a Text Serializer
    /// </summary>
    public interface ITextSerializer
    {
        /// <summary>
        /// Writes obj into context, which gathers the output across nested calls.
        /// </summary>
        void Serialize(DependencyObject obj, TextSerializerContext context);
    }
}
