/*
 * Xamarin.Forms page from compiled XAML that hides its navigation bar and ignores the hardware
 * back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PowerRatingPage : ContentPage
	{
		public PowerRatingPage()
		{
			InitializeComponent ();

            NavigationPage.SetHasNavigationBar(this, false);
        }

		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the back press as handled, so the page is not popped.
			return true;
		}
	}
}
