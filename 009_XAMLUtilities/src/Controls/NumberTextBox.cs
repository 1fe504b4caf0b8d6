using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;

namespace XAMLUtilities.Controls
{
    public class NumberTextBox : TextBox
    {
        /// <summary>
        /// Setting Handled drops the typed text before it reaches the box.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// A chunk passes only if it equals one culture symbol or separator exactly, or consists of
        /// digits only. "1." typed as one chunk is rejected. Char.IsDigit also accepts decimal
        /// digits of other scripts.
        /// </summary>
        private bool AreAllValidNumericChars(string str)
        {
            // Set this to true initially
            // so that when each char in the given
            // string is evaluated, true will be
            // returned.
            bool allAreValid = true;

            // Accept a single separator, sign or symbol of the current culture.
            if (str == NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator || str == NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator || str == NumberFormatInfo.CurrentInfo.CurrencySymbol || str == NumberFormatInfo.CurrentInfo.NegativeSign || str == NumberFormatInfo.CurrentInfo.NegativeInfinitySymbol || str == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator || str == NumberFormatInfo.CurrentInfo.NumberGroupSeparator || str == NumberFormatInfo.CurrentInfo.PercentDecimalSeparator || str == NumberFormatInfo.CurrentInfo.PercentGroupSeparator || str == NumberFormatInfo.CurrentInfo.PercentSymbol || str == NumberFormatInfo.CurrentInfo.PerMilleSymbol || str == NumberFormatInfo.CurrentInfo.PositiveInfinitySymbol || str == NumberFormatInfo.CurrentInfo.PositiveSign)
                return allAreValid;

            // Cycle through
            // all characters in the string.
            foreach (char c in str)
            {
                // All characters must
                // be numeric; once one
                // false result is computed,
                // allAreValid will always be false.
                allAreValid &= Char.IsDigit(c);
            }

            // An empty chunk passes, since the loop never runs.
            return allAreValid;
        }
    }
}
