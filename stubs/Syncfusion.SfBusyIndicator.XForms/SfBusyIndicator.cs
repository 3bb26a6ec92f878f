// Stand-in for Syncfusion.SfBusyIndicator.XForms: the app only declares its XAML namespace, so this holds
// the busy indicator as a Xamarin.Forms ActivityIndicator.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public class SfBusyIndicator : ActivityIndicator
    {
        public bool IsBusy { get => IsRunning; set => IsRunning = value; }
    }
}
