/*
 * Shows a XAML-compiled page without a navigation bar that the hardware back button cannot close.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoCardPage : ContentPage
    {
        public InfoCardPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the page is not popped.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
