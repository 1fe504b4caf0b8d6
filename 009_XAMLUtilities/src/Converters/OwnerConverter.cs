/*
 * Wraps a bound value in an OwnerWrapper that pairs it with its owner of a set type, so one
 * binding gives XAML both. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;

namespace XAMLUtilities.Converters
{
public class OwnerConverter : IValueConverter
{
	public OwnerConverter (Type ownerType)
	{
		OwnerType = ownerType;
	}
	
	public Type OwnerType {get; set;}

	public object Convert (object value, Type targetType, object parameter, CultureInfo culture)            
	{
		IOwnedObject owned = value as IOwnedObject;
		
		object owner = null;
		
		if (owned != null)
		{
			// Only owned objects get an owner lookup. Any other value yields a wrapper whose Owner
			// and Value are both null, because Value takes the cast result.
			owner = OwnershipHelpers.GetOwner (owned, OwnerType);
		}
		
		return new OwnerWrapper{Owner = owner, Value = owned};
	}

	public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
	{
		return null;
	}
}
}
