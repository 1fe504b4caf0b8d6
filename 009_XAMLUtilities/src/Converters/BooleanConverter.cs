namespace XAMLUtilities.Converters
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.Text.RegularExpressions;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Media;
	using GeneralHelpers;

	/// <summary>
	/// Converter switch for boolean properties. This converter understands several types of
	/// values for comparison.
	/// 
	/// Primitive Types: Converts by value. The parameter can be either a double or int, optionally
	/// prefixed with !, &gt;, &gt;=, &lt; or &lt;=.
	/// 
	/// Brushes: The parameter is parsed into brushes which are compared with the value. Several
	/// brushes may be separated by commas; each one prefixed with ! must not match, and all
	/// conditions must hold.
	/// </summary>
	public class BooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Non-boolean targets get null.
			if (targetType != typeof(bool) && targetType != typeof(bool?))
			{
				return null;
			}
			string param = parameter as string;
			// Starting at true means values of unhandled types convert to true.
			bool? result = true;
			if (value == null || value == DependencyProperty.UnsetValue)
			{
				result = false;
			}
			else if (value is Enum)
			{
				// Comparing two enum values.
				if (param != null)
				{
					// Enums compare by name; "!Name" matches any other name. An enum without a
					// parameter gives false.
					if (param.StartsWith(NOT))
					{
						result = value.ToString() != param.Substring(NOT.Length);
					}
					else
					{
						result = value.ToString() == param;
					}
				}
				else
				{
					result = false;
				}
			}
			else if (value is bool)
			{
				// A missing or "true" parameter (any case) returns the value; any other string
				// inverts it.
				string paramString = ((string) parameter ?? TRUE).ToLower();
				return (bool) value == (paramString == TRUE);
			}
			else if (value is int || value is int? || value is double || value is double?)
			{
				if (param != null)
				{
					param = param.Replace(" ", "");
					// Spaces are removed first, so "> = 5" splits into operator ">=" and number
					// "5". The number may carry a leading minus sign and a decimal point.
					Match m = Regex.Match(param, @"([^\d.-]*)(-?\d*\.?\d+)");
					string comp = null;
					if (m.Success)
					{
						comp = m.Groups[1].Value;
						param = m.Groups[2].Value;
					}
					double paramValue = double.Parse(param, CultureInfo.InvariantCulture),
					valueValue = System.Convert.ToDouble(value);
					switch (comp)
					{
						case NOT:
							result = valueValue != paramValue;
							break;
						case GREATER:
							result = valueValue > paramValue;
							break;
						case GREATERTHANEQUAL:
							result = valueValue >= paramValue;
							break;
						case LESS:
							result = valueValue < paramValue;
							break;
						case LESSTHANEQUAL:
							result = valueValue <= paramValue;
							break;
						default:
							result = valueValue == paramValue;
							break;
					}
				}
				else
				{
					// Without a parameter, any non-zero number is true.
					result = System.Convert.ToDouble(value) != 0;
				}
			}
			else if (value is ICollection)
			{
				result = ((ICollection) value).Count != 0;
			}
			else if (value is string)
			{
				string s = (string) value;
				if (param != null)
				{
					bool isSame = true;
					if (param.StartsWith(NOT))
					{
						isSame = false;
						param = param.Substring(NOT.Length);
					}
					// Comparison ignores case, and '_' in the parameter stands for a space:
					// "Not_Started" matches "not started".
					param = param.ToLower().Replace('_', ' ');
					result = (s.ToLower() == param) == isSame;
				}
				else
				{
					result = s.Length != 0;
				}
			}
			else if (value is Brush)
			{
				if (param == null)
				{
					// Reference comparison: only the shared Brushes.Transparent instance gives
					// false.
					result = value != Brushes.Transparent;
				}
				else
				{
					bool isSame = true;
					BrushConverter bc = new BrushConverter();
					foreach (string s in param.Split(','))
					{
						bool not = s.StartsWith(NOT);
						string s2 = s.TrimStart(NOT[0]);
						object parsed = bc.ConvertFrom(s2);
						SolidColorBrush parsedSolid = parsed as SolidColorBrush, valueSolid = value as SolidColorBrush;
						bool same = parsed == value || (parsedSolid != null && valueSolid != null && parsedSolid.Color == valueSolid.Color && parsedSolid.Opacity == valueSolid.Opacity);
						if (same == not)
						{
							isSame = false;
							break;
						}
					}
					result = isSame;
				}
			}
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private const string TRUE = "true";
		private const string NOT = "!";
		private const string GREATER = ">";
		private const string GREATERTHANEQUAL = ">=";
		private const string LESS = "<";
		private const string LESSTHANEQUAL = "<=";
	}
}
