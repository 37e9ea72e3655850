/*
 * Converts between bool and Visibility for bindings: true maps to Visible, and anything else,
 * including null or a non-bool, maps to Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NetworkBrowserControl
{
    /// <summary>
    /// Converts true to Visibility.Visible and false to Visibility.Collapsed, and back.
    /// </summary>
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible converts back to true; Collapsed, null or a non-Visibility value gives
            // false.
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
