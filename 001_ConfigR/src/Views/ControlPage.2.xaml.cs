using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    public partial class ControlPage : ContentPage
    {
    }
}
