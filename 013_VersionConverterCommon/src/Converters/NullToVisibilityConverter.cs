/*
 * Maps a bound value to Visibility: null collapses the element and anything else shows it.
 * ConvertBack returns UnsetValue, so the converter only works one way. ProvideValue returns one
 * shared instance.
 */
namespace VersionConverter.Common.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;

    public class NullToVisibilityConverter : MarkupConverter
    {
        private static NullToVisibilityConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new NullToVisibilityConverter());
        }

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Strings are also tested for emptiness, so "" collapses the element just as null
            // does.
            if (value is string str)
            {
                return string.IsNullOrEmpty(str) ? Visibility.Collapsed : Visibility.Visible;
            }

            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
