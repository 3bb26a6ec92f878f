using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductAlreadyClaimedPage : ContentPage
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ProductAlreadyClaimedPage()
        {
            InitializeComponent();

            // The page draws its own header with a close arrow, so the navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Disables the popping / backwards navigation
        /// </summary>
        /// <returns>always true - the close action of the view model is invoked instead</returns>
        protected override bool OnBackButtonPressed()
        {
            (this.BindingContext as ProductAlreadyClaimedPageViewModel)?.CloseCommand.Execute(null);
            // Returning true stops the platform from popping the page itself; the close command
            // runs instead, so back-button and header-arrow closing follow the same path.
            return true;
        }
    }
}
