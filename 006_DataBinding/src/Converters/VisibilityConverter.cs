/*
 * Maps a bound value to Visibility by passing the truth test to BooleanConverter, with a
 * colon-separated parameter that picks the hidden state and inversion.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DataBinding.Converters
{
	[ValueConversion(typeof(object), typeof(Visibility), ParameterType = typeof(string))]
	public class VisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (targetType != typeof(Visibility))
				return null;

			// default values
			var falseState = Visibility.Collapsed;
			var inverse = false;

			// parse parameter
			string booleanBindingParam = null;
			if (parameter != null)
			{
				var param = parameter.ToString();
				// Each colon-separated token sets either the hidden state or inversion; any other
				// token becomes the parameter for BooleanConverter, and the last such token wins,
				// so "Hidden:foo" hides with Hidden and passes "foo".
				var split = param.Split(':');
				foreach (var option in split)
				{
					switch (option)
					{
						case "Collapsed":
							// ignore - we're already using collapsed as default
							continue;
						case "Hidden":
							falseState = Visibility.Hidden;
							continue;
						case "!Collapsed":
							inverse = true;
							continue;
						case "!Hidden":
							falseState = Visibility.Hidden;
							inverse = true;
							continue;
					}

					booleanBindingParam = option;
				}
			}

			// flip state based on parameters
			var bindingParamResult = (bool)new BooleanConverter().Convert(value, typeof(bool), booleanBindingParam, culture);
			// Visible when the boolean result differs from the inverse flag: with "!Hidden", a
			// false result gives Visible and a true result gives Hidden.
			if (bindingParamResult != inverse)
				return Visibility.Visible;

			return falseState;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
