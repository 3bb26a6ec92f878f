/*
 * Full-screen scan page whose hardware back button runs the view model's close command instead of
 * the default navigation.
 */
using ConfigR.ViewModels;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;


namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProductScanPage : ContentPage
    {
        public AddProductScanPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            AddProductVerifyPageViewModel context = this.BindingContext as AddProductVerifyPageViewModel;
            context?.CloseCommand.Execute(null);
            // Returning true consumes the press, so the page is never popped by default, even when
            // the binding context isn't that view model.
            return true;
        }

    }
}
