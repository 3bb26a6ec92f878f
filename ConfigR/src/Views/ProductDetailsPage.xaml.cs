/*
 * Hosts a compiled-XAML page with no navigation bar, sending back presses to the bound view
 * model's close command instead of default navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDetailsPage : ContentPage
    {
        public ProductDetailsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ConfigR.ViewModels.ProductDetailsPageViewModel)?.CloseCommand.Execute(null);
            // Returning true consumes the press, so the platform never pops the page itself, even
            // when the binding context is another type and nothing runs.
            return true;
        }

    }
}
