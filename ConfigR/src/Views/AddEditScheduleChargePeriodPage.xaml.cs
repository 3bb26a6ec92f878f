/*
 * Builds a XAML-compiled Xamarin.Forms page whose constructor loads its markup, then hides the
 * navigation bar.
 */
using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddEditScheduleChargePeriodPage : ContentPage
	{
		public AddEditScheduleChargePeriodPage()
		{
			InitializeComponent();
			// This only has an effect when the page is shown inside a NavigationPage.
			NavigationPage.SetHasNavigationBar(this, false);
		}
    }
}
