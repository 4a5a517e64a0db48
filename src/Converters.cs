/*
 * Value converters for data binding: one shows a registration key as uppercase lines of at most 64
 * characters and joins the edited text back into a single key, the other shows a millisecond count
 * as seconds and converts back.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace XMC
{
    [ValueConversion(typeof(string), typeof(string))]
    public class RegistrationKeyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(targetType != typeof(string)) throw new InvalidOperationException("The target must be a string");
            // The pattern has no single-line option, so "." never matches a newline and existing
            // line breaks also end a chunk; a 130-character key gives lines of 64, 64 and 2.
            var splitRegistrationKey = Regex.Matches((string) value, @"(.{1,64})").Cast<Match>().Select(m => m.Value.ToUpper()).ToList();
            return String.Join("\n", splitRegistrationKey);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Splitting on a null separator array splits on whitespace, so line breaks and spaces
            // are dropped before uppercasing.
            return String.Join("", ((string) value).Split(default(string[]), StringSplitOptions.RemoveEmptyEntries)).ToUpper();
        }
    }


    [ValueConversion(typeof(double), typeof(double))]
    public class MillisecondsToSecondsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Dividing by 1000.0 keeps fractions, so 1500 becomes 1.5.
            return ((int)value) / 1000.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Rounds to the nearest whole millisecond, so 1.5 becomes 1500.
            return (int)Math.Round(((double)value) * 1000);
        }
    }
}
