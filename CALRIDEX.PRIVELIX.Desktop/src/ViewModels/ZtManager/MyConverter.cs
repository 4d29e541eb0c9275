using System;
using System.Windows.Data;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager
{
    /// <summary>
    /// Bound value and parameter compare as text, ignoring case, so enums, numbers and strings all
    /// match by their printed form.
    /// </summary>
    public class MyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && parameter != null)
            {
                string valueStr = value.ToString();

                string paraStr = parameter.ToString();

                bool result = valueStr.Equals(paraStr, StringComparison.InvariantCultureIgnoreCase);

                return result;

            }

            else

                return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && parameter !=null)
            {
                // Throws if the target sends anything but a bool; unchecked leaves the source as
                // it is, so the button unchecked by the group does not overwrite the new choice.
                bool s = (bool)value;

                if (s)
                    return parameter.ToString();

                else
                    return Binding.DoNothing;
            }

            return null;
        }

    }
}
