using System;
using System.Globalization;
using Xamarin.Forms;

namespace ConfigR.Common.Converters
{
    /// <summary>
    /// true gives a column/row of the width in ConverterParameter (absolute units, Auto when no
    /// parameter); false gives zero width, which hides it.
    /// </summary>
    public class IsVisibleToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isVisible && isVisible)
            {
                return parameter == null ? GridLength.Auto : new GridLength(System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture));
            }

            return new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
