/*
 * Xamarin.Forms page that hides its navigation bar and sends the hardware back button to the bound
 * view model's close command instead of default navigation.
 */
#pragma warning disable
namespace ConfigR.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AddProductNamePage : global::Xamarin.Forms.ContentPage {
        
        public AddProductNamePage() {
            this.InitializeComponent();
            global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }
        
        protected override bool OnBackButtonPressed() {
            // must not base.OnBackButtonPressed()
            global::ConfigR.ViewModels.AddProductNamePageViewModel vm = this.BindingContext as global::ConfigR.ViewModels.AddProductNamePageViewModel;
            if (vm != null) {
                vm.CloseCommand.Execute(null);
            }
            // True marks the press as handled, so the page is not popped; with any other binding
            // context, back does nothing.
            return true;
        }
    }
}
