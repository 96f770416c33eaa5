/*
 * Negates a bool in both directions and hands out one shared instance from ProvideValue. A null or
 * non-bool value makes the cast throw, and MarkupConverter turns that into
 * DependencyProperty.UnsetValue.
 */
namespace VersionConverter.Common.Converters
{
    using System;
    using System.Globalization;

    public class InverseBooleanConverter : MarkupConverter
    {
        private static InverseBooleanConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new InverseBooleanConverter());
        }

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool) value;
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool) value;
        }
    }
}
