/*
 * Turns an enum value into a bool for WPF bindings by testing it against the converter parameter,
 * and turns a checked true back into that parameter. When used from XAML as a markup extension,
 * each use gets the one instance that ProvideValue creates on its first call.
 */
namespace VersionConverter.Common.Converters
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class EnumToBooleanConverter : MarkupExtension, IValueConverter
    {
        private static EnumToBooleanConverter _converter;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (value == null)
            {
                return null;
            }

            // A list parameter gives true when any Enum element in it equals the value; OfType
            // skips items that are not enums.
            var parameters = parameter as IEnumerable;
            if (parameters != null)
            {
                return parameters.OfType<Enum>().Any(value.Equals);
            }

            // For a [Flags] type the result is true when each bit of value is also set in
            // parameter: parameter A|B with value A gives true, and value A|C gives false.
            return value.GetType().GetCustomAttribute<FlagsAttribute>() != null
                ? ((Enum)parameter).HasFlag((Enum)value)
                : value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // A false value or a list parameter gives DoNothing, so unchecking never writes
            // anything back to the source.
            if (!value.Equals(true) || parameter is IEnumerable)
            {
                return Binding.DoNothing;
            }

            return targetType.GetCustomAttribute<FlagsAttribute>() != null ? Binding.DoNothing : parameter;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new EnumToBooleanConverter());
        }
    }
}
