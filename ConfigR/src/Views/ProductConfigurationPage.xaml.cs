/*
 * A Xamarin.Forms page that hides its navigation bar and routes the back button to the bound view
 * model's close command instead of the default back navigation.
 */
using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductConfigurationPage : ContentPage
    {

        public ProductConfigurationPage()
        {
            InitializeComponent();

            // Suppress default navigation bar
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // If the binding context is any other type, the back press is still swallowed and
            // nothing happens.
            if (BindingContext is ProductConfigurationPageViewModel viewModel)
            {
                viewModel.CloseCommand.Execute(null);
            }

            // Return true to block the default behavior
            return true;
        }
    }
}
