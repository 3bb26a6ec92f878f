using Microsoft.Identity.Client;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    public partial class AccountPage : ContentPage
    {
    }
}
