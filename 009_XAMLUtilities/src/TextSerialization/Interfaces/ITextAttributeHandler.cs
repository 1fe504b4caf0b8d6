using System;
using System.Collections;
using System.Windows;

namespace XAMLUtilities.TextSerialization.Interfaces
{
    /// <summary>
    /// This interface represents a class that can handle a given attribute value in a <see cref="TextSerializer"/>
    /// </summary>
    public interface ITextAttributeHandler
    {
        /// <summary>
        /// Applies a given attribute to a given destination
        /// </summary>
        /// <param name="targetObject">Object that we are applying the attribute to - optional</param>
        /// <param name="context">Context that we are applying to</param>
        /// <param name="property">Property that we are serializing</param>
        /// <param name="value">Value of the attribute</param>
        object ApplyValue(DependencyObject targetObject, TextSerializerContext context, DependencyProperty property, object value);

        /// <summary>
        /// Sets the final value in the text container after all property values have been computed.
        /// </summary>
        /// <param name="targetObject">Object that we are applying the attribute to - optional</param>
        /// <param name="context">Context to get the final value into.</param>
        /// <param name="contexts">The entire context stack</param>
        void ApplyFinalValue(DependencyObject targetObject, TextSerializerContext context, IEnumerable contexts);

        /// <summary>
        /// Represents the type of attribute that this handler handles.
        /// </summary>
        TextAttributeType AttributeType
        { get; }
    }
}
