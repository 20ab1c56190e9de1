using System;
using System.Globalization;

namespace CommonNamespace
{
    /// <summary>
    /// Turns float and double values into text and back for the user interface, data files and
    /// database records. Text is written in the current culture (the program's language: "1,5"
    /// under ru, "1.5" under en-US). Reading accepts either ',' or '.' as the decimal separator
    /// in any culture, so a file saved under one language reads back under the other. Text that
    /// is not a number throws FormatException, whose message the callers show.
    /// </summary>
    public class FloatFormatter
    {
        public static string Set(float value)
        {
            return value.ToString(CultureInfo.CurrentCulture);
        }

        public static string Set(float value, string format)
        {
            return value.ToString(format, CultureInfo.CurrentCulture);
        }

        public static string SetD(double value)
        {
            return value.ToString(CultureInfo.CurrentCulture);
        }

        public static string SetD(double value, string format)
        {
            return value.ToString(format, CultureInfo.CurrentCulture);
        }

        public static float Get(string text)
        {
            return float.Parse(Normalize(text), NumberStyles.Float, CultureInfo.CurrentCulture);
        }

        public static double GetD(string text)
        {
            return double.Parse(Normalize(text), NumberStyles.Float, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Puts the current culture's decimal separator in place of both ',' and '.'.
        /// </summary>
        private static string Normalize(string text)
        {
            if (text == null)
            {
                return null;
            }
            string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return text.Replace(",", separator).Replace(".", separator);
        }
    }
}
