/*
 * Turns an enum value into the text of its Description attribute for a WPF binding, falling back
 * to the member name; non-enum values pass through unchanged and converting back always throws.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace Core.UI.OrderShow
{
    /// <summary>
    /// Shows an enum value (an order state) by its Description text.
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Enum e))
                return value;
            // Looks the attribute up on the enum's public field named by the value's ToString
            // text.
            var attr = (DescriptionAttribute)Attribute.GetCustomAttribute(e.GetType().GetField(e.ToString()), typeof(DescriptionAttribute));
            return attr?.Description ?? e.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
