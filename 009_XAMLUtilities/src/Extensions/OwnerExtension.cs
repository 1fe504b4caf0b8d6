/*
 * A Binding that passes its value through OwnerConverter, so the target receives an OwnerWrapper
 * holding the value's owner of the given type.
 */
using System;
using System.Windows.Data;
using XAMLUtilities.Converters;

namespace XAMLUtilities.Extensions
{
	public class OwnerExtension : Binding
	{
		public OwnerExtension (Type ownerType)
		{
			Converter = new OwnerConverter (ownerType);
		}
		
		public OwnerExtension (Type ownerType, string path)
			:base(path)
		{
			Converter = new OwnerConverter (ownerType);
		}
	}
}
