/*
 * Code-behind for a popup page whose layout comes from XAML compiled at build time.
 */
using ConfigR.Controls;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogCountryPicker : CustomPopupPage
    {
        public DialogCountryPicker()
        {
            // Builds the controls declared in the XAML, so it must run before they are used.
            InitializeComponent();
        }
    }
}
