/*
 * Builds WPF flow-document content from strings and from objects that raise change notifications,
 * and adds small string utilities. The plain string-to-Run helpers return null for null or empty
 * input instead of an empty Run, and the INamedObject overloads pass null through, so callers can
 * leave out missing pieces. Bound runs take a source and property paths. The multi-path overloads
 * hand the format or converter to SetMultibinding on a BindableRun. Formatting helpers such as
 * Join and Parenthesize drop empty parts rather than emitting bare separators or brackets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.Controls;

namespace XAMLUtilities.GeneralHelpers
{
    public static class StringHelpers
    {
        public static CollectionListeningSpan<TElementType> ToSpan<TElementType>(this ObservableList<TElementType> collection, Func<ObservableList<TElementType>, IEnumerable<Inline>> converter)
        {
            var ret = new CollectionListeningSpan<TElementType>(collection, converter);
            return ret;
        }

        public static BindableRun ToRun(this INotifyPropertyChanged o, string PropertyName)
        {
            return new BindableRun(o, PropertyName);
        }

        public static BindableRun ToRun(this INotifyPropertyChanged o, string PropertyName, string format)
        {
            return new BindableRun(o, PropertyName, format);
        }

        /// <summary>
        /// The fixed format is wrapped in a lambda to share the getter-based SetMultibinding, and
        /// paths resolve against o as the DataContext.
        /// </summary>
        public static BindableRun ToRun(this INotifyPropertyChanged o, string formatString, params string[] paths)
        {
            var ret = new BindableRun();
            ret.DataContext = o;
            return ret.SetMultibinding(() => formatString, paths);
        }

        public static BindableRun ToRun(this INotifyPropertyChanged o, Func<string> formatStringGetter, params string[] paths)
        {
            return new BindableRun() { DataContext = o }.SetMultibinding(formatStringGetter, paths);
        }

        public static BindableRun ToRun(this INotifyPropertyChanged o, string PropertyName, Func<object,string> converter)
        {
            return new BindableRun(o, PropertyName)
            {
                Converter = converter,
            };
        }

        public static BindableRun<TElementType> ToRun<TElementType>(this INotifyPropertyChanged o, string PropertyName, Func<TElementType,string> converter)
        {
            return new BindableRun<TElementType>(o, PropertyName)
            { 
                Converter = converter,
            };
        }


        /// <summary>
        /// A null or empty value becomes null text instead of "()", so "x" shows "(x)".
        /// </summary>
        public static BindableRun<string> ToParenthesizedRun(this INotifyPropertyChanged o, string propertyName)
        {
            return o.ToRun<string>(propertyName, s =>
            {
                if (!string.IsNullOrEmpty(s))
                    return string.Format("({0})", s);

                else
                    return null;
            });
        }

        /// <summary>
        /// Passing null for the unused setting leaves that property of the run unchanged.
        /// </summary>
        public static BindableRun ToRun(this INotifyPropertyChanged o, string PropertyName, SolidColorBrush brush)
        {
            return o.ToRun(PropertyName, null, brush);
        }

        public static BindableRun ToRun(this INotifyPropertyChanged o, string PropertyName, double fontsize)
        {
            return o.ToRun(PropertyName, fontsize, null);
        }

        public static BindableRun ToRun(this INotifyPropertyChanged o, string PropertyName, double? fontsize, SolidColorBrush textcolor)
        {
            var ret = new BindableRun(o, PropertyName);

            if (fontsize != null)
                ret.FontSize = fontsize.Value;

            if (textcolor != null)
                ret.Foreground = textcolor;

            return ret;
        }

        public static System.Windows.Documents.TableCell ToCell(this Inline inline, System.Windows.TextAlignment alignment)
        {
            return new System.Windows.Documents.TableCell(new Paragraph(inline))
            {
                TextAlignment = alignment
            };
        }

        public static System.Windows.Documents.TableCell ToCell(this Inline inline)
        {
            return new System.Windows.Documents.TableCell(new Paragraph(inline));
        }

        /// <summary>
        /// Here the source goes to SetMultibinding directly instead of through DataContext.
        /// </summary>
        public static BindableRun ToRun(this INotifyPropertyChanged o, Func<object[], string> convert, params string[] Properties)
        {
            var ret = new BindableRun();
            ret.SetMultibinding(convert, o, Properties);
            return ret;
        }

        /// <summary>
        /// ReferencedObject is read once per element, and references whose target is null are
        /// skipped; evaluation is lazy.
        /// </summary>
        public static IEnumerable<string> GetNames<TReferenceType>(this IEnumerable<TReferenceType> objects)
            where TReferenceType : IObjectReference
        {
            var pairs = from o in objects
                    let referenced = o.ReferencedObject
                    select new { Object = o, referenced = referenced };

            return from arg in pairs
                   where arg.referenced != null
                   select arg.referenced.GetName();
        }

        public static Run ToRun(this XAMLUtilities.ViewModel.Interfaces.INamedObject no)
        {
            if (no != null)
                return no.Name.ToRun();

            else
                return null;
        }

        public static Run ToLowerRun(this XAMLUtilities.ViewModel.Interfaces.INamedObject no)
        {
            if (no != null)
                return no.Name.ToLowerRun();

            else
                return null;
        }

        /// <summary>
        /// Unparsable or out-of-range input leaves t at 0, so "abc" gives "0", while "1234567"
        /// gives "1,234,567" with the current culture's group separator.
        /// </summary>
        public static string CommaFormat(this string s)
        {
            if (s == null)
                return string.Empty;

            int t;
            int.TryParse(s, out t);
            
            return string.Format("{0:#,0}", t);
        }

        /// <summary>
        /// Case-insensitive under the invariant culture; two nulls compare equal.
        /// </summary>
        public static bool EqualsInvariant(this string s1, string s2)
        {
            return string.Equals(s1, s2, StringComparison.InvariantCultureIgnoreCase);
        }

        public static Run ToRun(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            return new Run(str);
        }

        public static Bold ToBold(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            return new Bold(new Run(str));
        }

        public static Run ToLowerRun(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            return new Run(str.ToLower());
        }

        public static Run ToRun(this string str, double? fontsize, SolidColorBrush textcolor)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            var run = new Run(str);

            if (fontsize != null)
                run.FontSize = fontsize.Value;

            if (textcolor != null)
                run.Foreground = textcolor;

            return run;
        }

        public static Run ToRun(this string str, SolidColorBrush textcolor)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            var run = new Run(str);

            if (textcolor != null)
                run.Foreground = textcolor;

            return run;
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Only a non-null zero-length string counts; null returns false.
        /// </summary>
        public static bool IsEmpty(this string str)
        {
            return str == string.Empty;
        }

        /// <summary>
        /// str fills {0} of inputString. Because null is not "empty" here, a null str is formatted
        /// as blank text, so "Name: {0}" gives "Name: ".
        /// </summary>
        public static string FormatNonEmpty(this string str, string inputString)
        {
            if (!str.IsEmpty())
                return string.Format(inputString, str);

            else
                return string.Empty;
        }

        /// <summary>
        /// Null or empty input yields an empty string with no brackets.
        /// </summary>
        public static string Parenthesize(this string str, string pre, string post)
        {
            if (str.IsNullOrEmpty())
                return string.Empty;

            return string.Format("{0}{1}{2}", pre, str, post);
        }

        public static string Parenthesize(this string str)
        {
            return Parenthesize(str, "(", ")");
        }

        /// <summary>
        /// Empty entries are dropped to avoid doubled separators: Join(", ", "a", "", "b") gives
        /// "a, b".
        /// </summary>
        public static string Join(string sep, params string[] arr)
        {
            return string.Join(sep, arr.Where(s=>!s.IsNullOrEmpty()).ToArray());
        }


        public static string ToStringSafe(this object obj)
        {
            if (obj == null)
                return string.Empty;

            return obj.ToString();
        }

        /// <summary>
        /// A null provider means the current culture formats the value.
        /// </summary>
        public static string ToStringSafe<TElementType>(this TElementType? i, string NumberFormat)
            where TElementType : struct, IFormattable
        {
            if (!i.HasValue)
                return string.Empty;

            return i.Value.ToString(NumberFormat, null);
        }

        public static TElementType NullIf<TElementType>(this TElementType s, Func<TElementType, bool> f)
            where TElementType : class
        {
            if (f(s))
                return null;

            else
                return s;
        }

        /// <summary>
        /// Each target is removed everywhere and the result is trimmed after every removal.
        /// contains stays true once any target was found, so "Foo (x)" with target "(x)" gives
        /// "Foo" and true.
        /// </summary>
        public static string RemoveString(this string str, out bool contains, params string[] targets)
        {
            contains = false;

            foreach (var t in targets)
            {
                contains = contains ? contains : str.Contains(t);
                str = str.Replace(t, string.Empty).Trim();
            }

            return str;
        }
    }
}
