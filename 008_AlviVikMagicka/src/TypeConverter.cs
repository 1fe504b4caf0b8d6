/*
 * Registers string converters for the Vector2, Vector3 and Color types, so that
 * TypeDescriptor.GetConverter, and Converters.ConvertFromString built on it, can parse them from
 * text. Startup attaches one description provider per type, and each provider hands back a
 * descriptor whose GetConverter returns the matching converter. Vectors are parsed from
 * comma-separated numbers, and colors from a static property name on Color or from whatever
 * System.Drawing.Color's converter accepts. Startup has to run before these types are parsed for
 * the custom converters to be used.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using MDX;

namespace AlviVik.Magicka
{
	internal class VectorTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
		{
			string valueString = value as string;
			if (valueString != null)
			{
				// Example: "1.5, 2" gives X 1.5 and Y 2, while Z keeps its value from new
				// Vector3(); parts past the third are ignored.
				string[] values = valueString.Split(new char[] { ',' });
				Vector3 result = new Vector3();
				if (values.Length > 0)
				{
					// float.Parse uses the culture argument; bad text throws FormatException.
					result.X = float.Parse(values[0].Trim(), culture);
				}
				if (values.Length > 1)
				{
					result.Y = float.Parse(values[1].Trim(), culture);
				}
				if (values.Length > 2)
				{
					result.Z = float.Parse(values[2].Trim(), culture);
				}
				return result;
			}
			else
			{
				return base.ConvertFrom(context, culture, value);
			}
		}
	}

	internal class Vector2TypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
		{
			string valueString = value as string;
			if (valueString != null)
			{
				// Parts after the second are ignored.
				string[] values = valueString.Split(new char[] { ',' });
				Vector2 result = new Vector2();
				if (values.Length > 0)
				{
					result.X = float.Parse(values[0].Trim(), culture);
				}
				if (values.Length > 1)
				{
					result.Y = float.Parse(values[1].Trim(), culture);
				}
				return result;
			}
			else
			{
				return base.ConvertFrom(context, culture, value);
			}
		}
	}

	internal class VectorTypeDescriptionProvider : TypeDescriptionProvider
	{
		public override System.ComponentModel.ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
		{
			// The type and instance arguments are not consulted; every request gets a fresh
			// descriptor whose only override is GetConverter.
			return new VectorTypeDescriptor();
		}

		class VectorTypeDescriptor : CustomTypeDescriptor
		{
			public override TypeConverter GetConverter()
			{
				return new VectorTypeConverter();
			}
		}
	}

	internal class Vector2TypeDescriptionProvider : TypeDescriptionProvider
	{
		public override System.ComponentModel.ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
		{
			return new VectorTypeDescriptor();
		}

		class VectorTypeDescriptor : CustomTypeDescriptor
		{
			public override TypeConverter GetConverter()
			{
				return new Vector2TypeConverter();
			}
		}
	}

	internal class ColorTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
		{
			string valueString = value as string;

			if (valueString != null)
			{
				// GetProperty matches the name case-sensitively, so only text spelled exactly like
				// one of Color's public static properties takes this branch.
				System.Reflection.PropertyInfo name = typeof(Color).GetProperty(valueString, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
				if (name == null)
				{
					// Now see if it's an HTML hex code.
					System.Drawing.Color result = (System.Drawing.Color)drawingColorConverter.ConvertFrom(context, culture, value);
					// System.Drawing's converter accepts named colors and hex codes, and the
					// channels are copied over in R, G, B, A order.
					return new Color(result.R, result.G, result.B, result.A);
				}
				else
				{
					return name.GetValue(null, null);
				}
			}
			// Non-string input falls to the base converter, which cannot convert it and throws.
			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// Built once per converter instance, while the providers create a new converter on each
		/// GetConverter call.
		/// </summary>
		private System.ComponentModel.TypeConverter drawingColorConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Color));
	}

	internal class ColorTypeDescriptionProvider : TypeDescriptionProvider
	{
		public override System.ComponentModel.ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
		{
			return new ColorTypeDescriptor();
		}

		class ColorTypeDescriptor : CustomTypeDescriptor
		{
			public override TypeConverter GetConverter()
			{
				return new ColorTypeConverter();
			}
		}
	}

	public static class Converters
	{
		public static T ConvertFromString<T>(string value)
		{
			// Parses with the invariant culture, which the custom converters above pass on to
			// their parsing.
			return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, value);
		}

		public static void Startup()
		{
			// AddProvider puts each provider in front of the type's existing ones, so its
			// descriptor is consulted first.
			TypeDescriptor.AddProvider(new Vector2TypeDescriptionProvider(), typeof(Vector2));
			TypeDescriptor.AddProvider(new VectorTypeDescriptionProvider(), typeof(Vector3));
			TypeDescriptor.AddProvider(new ColorTypeDescriptionProvider(), typeof(Color));
		}
	}
}
