/*
 * Maps a boolean-like value to Visibility, with the visibility used for false and any inversion
 * read from a colon-separated parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Text;
using System.Globalization;

namespace XAMLUtilities.Converters
{
	[ValueConversion(typeof(object), typeof(Visibility), ParameterType = typeof(string))]
	public class VisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType,
							  object parameter,
							  CultureInfo culture)
		{

			// Only Visibility targets are served; any other target gets null.
			if (targetType != typeof(Visibility))
				return null;

			var visibilityWhenFalse = Visibility.Collapsed;
			var inverted = false;
			string convertedParameter = null;

			if (parameter != null)
			{
				var strParam = parameter.ToString();
				var strs = strParam.Split(':');

				// Tokens combine, so "Hidden:!Collapsed" gives Hidden and inverted. Any other
				// token is passed to BooleanConverter as its parameter, and the last such token
				// wins.
				foreach (var p in strs)
				{
					switch (p)
					{
						case "Collapsed":
							break;
						case "Hidden":
							visibilityWhenFalse = Visibility.Hidden;
							break;
						case "!Collapsed":
							inverted = true;
							break;
						case "!Hidden":
							visibilityWhenFalse = Visibility.Hidden;
							inverted = true;
							break;
						default:
							convertedParameter = p;
							break;
					}
				}
			}

			var result = (bool) new BooleanConverter().Convert(value, typeof (bool), convertedParameter, culture);
			// Inversion flips the test: with "!Hidden", true gives Hidden and false gives Visible.
			return (result != inverted) ? Visibility.Visible : visibilityWhenFalse;
		}

		public object ConvertBack(object value, Type targetType,
								  object parameter,
								  CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
