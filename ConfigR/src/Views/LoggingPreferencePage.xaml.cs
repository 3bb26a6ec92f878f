/*
 * Xamarin.Forms page whose controls come from its XAML markup.
 */
using Xamarin.Forms;

namespace ConfigR.Views
{
    public partial class LoggingPreferencePage : ContentPage
    {
        public LoggingPreferencePage()
        {
            InitializeComponent();
            // Only takes effect when hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
