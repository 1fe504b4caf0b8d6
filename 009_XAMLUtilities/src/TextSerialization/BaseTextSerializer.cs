/*
 * A base for text serializers of one element type. Subclasses write a typed Serialize, and the
 * untyped interface call casts to that type and forwards to it.
 */
using System.Windows;
using System.Windows.Controls;
using XAMLUtilities.Editing;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.TextSerialization.Interfaces;
using XAMLUtilities.ViewModel;

namespace XAMLUtilities.TextSerialization
{
public abstract class BaseTextSerializer<TObjectType> : ITextSerializer where TObjectType : DependencyObject
{
	public abstract void Serialize (TObjectType obj, TextSerializerContext context);
	
	void ITextSerializer.Serialize (DependencyObject obj, TextSerializerContext context)
	{
		// An object of another type makes this cast throw InvalidCastException.
		Serialize ((TObjectType)obj, context);
	}
}
}
