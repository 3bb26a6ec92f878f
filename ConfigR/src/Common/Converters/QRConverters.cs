using System;
using System.Globalization;
using Xamarin.Forms;

namespace ConfigR.Common.Converters
{
    /// <summary>
    /// Appliance id read from the QR code, or a dash while nothing has been scanned.
    /// </summary>
    public class QRIDToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string id = value as string;
            return string.IsNullOrWhiteSpace(id) ? "-" : id;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Security code (PIN) read from the QR code, or a dash while nothing has been scanned.
    /// </summary>
    public class QRPinToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string pin = value as string;
            return string.IsNullOrWhiteSpace(pin) ? "-" : pin;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Image over the scan box: a tick once a code has been scanned, else the QR icon.
    /// </summary>
    public class QRScannedToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool scanned = value is bool b && b;
            return scanned ? "ic_tick" : "qr_code_24px";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
