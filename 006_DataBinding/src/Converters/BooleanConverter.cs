using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace DataBinding.Converters
{
	/// <summary>
	/// Turns a bound value into a bool for display rules. The parameter string picks the test, and
	/// the runtime type of the value picks how it is read.
	/// </summary>
	public class BooleanConverter : IValueConverter
	{
		const string TRUE = "true";
		const string NOT = "!";

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only bool or bool? targets get an answer; any other target type gets null.
			if (targetType != typeof(bool) &&
				targetType != typeof(bool?))
				return null;

			string castParameter = parameter as string;
			bool result = true;

			if (value == null)
			{
				result = false;
			}
			else if (value is Enum) // ninja hack to make comparing to single enum value possible
			{
				if (castParameter != null)
				{
					// Enum values are compared by name, so the parameter "!Closed" is true for
					// every value whose name is not Closed.
					if (castParameter.StartsWith(NOT))
						result = value.ToString() != castParameter.Substring(NOT.Length);
					else
						result = value.ToString() == castParameter;
				}
				else
					result = false;
			}
			else if (value is Boolean)
			{
				// A null parameter means "true". Any other text except "true", in any case, tests
				// for false.
				var checkedForTrue = (((string)parameter) ?? TRUE).ToLower();
				bool shouldBeTrue = checkedForTrue == TRUE;

				return (bool)value == shouldBeTrue;
			}
			else if (value is int || value is int?)
			{
				if (castParameter != null)
				{
					// remove any spaces
					castParameter = castParameter.Replace(" ", "");
					// Group 1 is an optional operator prefix and group 2 the number, which may carry a
					// minus sign. For example, "> = 5" becomes ">=5", giving type ">=" and number 5.
					var match = Regex.Match(castParameter, @"([^\d-]*)(-?\d+)");

					string type = null;

					if (match.Success)
					{
						type = match.Groups[1].Value;
						castParameter = match.Groups[2].Value;
					}

					// extract number
					int number = int.Parse(castParameter);

					var intValue = (int)value;

					// A missing or unrecognized prefix falls through to the default case, which
					// tests equality.
					switch (type)
					{
						case NOT:
							result = intValue != number;
							break;
						case ">":
							result = intValue > number;
							break;
						case ">=":
							result = intValue >= number;
							break;
						case "<":
							result = intValue < number;
							break;
						case "<=":
							result = intValue <= number;
							break;
						default:
							result = intValue == number;
							break;
					}
				}
				else
				{
					// assume not equal to zero
					result = (int)value != 0;
				}
			}
			else if (value is ICollection)
			{
				// assume not empty collection
				result = ((ICollection)value).Count != 0;
			}
			else if (value is string)
			{
				string v = (string)value;
				if (castParameter != null)
				{
					bool checkResult = true;

					// see if it's the opposite
					if (castParameter.StartsWith(NOT))
					{
						checkResult = false;
						castParameter = castParameter.Substring(NOT.Length);
					}

					// now replaces underscores with spaces so you can bind to items in your enums
					castParameter = castParameter.ToLower().Replace('_', ' ');
					// check it against the string
					result = (v.ToLower() == castParameter) == checkResult;
				}
				else
				{
					result = v.Length != 0;
				}
			}
			else if (value is Brush)
			{
				if (castParameter == null)
				{
					// Without a parameter, the test is a reference comparison with
					// Brushes.Transparent.
					result = value != Brushes.Transparent;
				}
				else
				{
					result = true;

					BrushConverter bc = new BrushConverter();

					// break it down by comma
					foreach (string param in castParameter.Split(','))
					{
						// see if it's the opposite
						var checkResult = param.StartsWith(NOT);
						// remove the exclamation point
						var cleanParam = param.TrimStart(NOT[0]);

						// convert the parameter to a brush and compare the result up against what's specified
						var paramBrush = bc.ConvertFrom(cleanParam) as SolidColorBrush;
						var valueBrush = value as SolidColorBrush;
						bool same = value == paramBrush || (paramBrush != null && valueBrush != null &&
							valueBrush.Color == paramBrush.Color && valueBrush.Opacity == paramBrush.Opacity);
						if (same == checkResult)
						{
							result = false;
							break;
						}
					}
				}
			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
