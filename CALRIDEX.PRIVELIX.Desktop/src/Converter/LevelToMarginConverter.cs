/*
 * Maps a level value to a left margin: "1" gets no indent and every other value 20 units. The
 * value is compared by its ToString form, so both 1 and "1" count as level one. ConvertBack is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CALRIDEX.PRIVELIX.Desktop.Converter
{
    public class LevelToMarginConverter : IValueConverter
    {
        //缩进的大小
        private const double c_IndentSize = 15.0;
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o.ToString() == "1")
            {
                return new System.Windows.Thickness(0, 0, 0, 0);
            }
            else
            {
                return new System.Windows.Thickness(20, 0, 0, 0);
            }
        }
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
