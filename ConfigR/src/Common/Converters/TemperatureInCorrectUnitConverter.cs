using System;
using System.Globalization;
using ConfigR.Common.Constants;
using MobileControls.Common.Utils;
using Xamarin.Forms;

namespace ConfigR.Common.Converters
{
    /// <summary>
    /// Temperatures are kept in Celsius. Shows the number in the app's unit (App.TemperatureUnit);
    /// the unit symbol is a separate label bound to TempUnit.
    /// </summary>
    public class TemperatureInCorrectUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            double celsius = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            double shown = App.TemperatureUnit == ETemperatureUnit.Fahrenheit ? TemperatureConversionHelper.ConvertToFahrenheit(celsius) : celsius;
            return shown.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
