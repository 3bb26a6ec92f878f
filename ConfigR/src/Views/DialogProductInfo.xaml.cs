/*
 * Ties a popup page type to its XAML layout, which is compiled at build time.
 */
using ConfigR.Controls;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogProductInfo : CustomPopupPage
    {
        public DialogProductInfo()
        {
            // Builds the XAML-defined content, so named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
