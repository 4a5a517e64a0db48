using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace XMC
{
    /// <summary>
    /// Visible when the value is false; when true, returns Hidden if the parameter is "Hide" and
    /// Collapsed otherwise.
    /// </summary>
    public class InverseBooleanVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
                throw new InvalidOperationException("The target must be a boolean");

            // The value must be a bool; any other value throws on the cast.
            if (!(bool)value)
            {
                return Visibility.Visible;
            }

            if ((string)parameter == "Hide")
            {
                return Visibility.Hidden;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Visible only when every value is false; one true value collapses the target. An empty value
    /// list gives Visible.
    /// </summary>
    public class InverseBooleanVisibilityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
                throw new InvalidOperationException("The target must be a boolean");

            foreach(var value in values)
            {
                if ((bool)value)
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        /// <summary>
        /// Binding is one way; converting back is not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
