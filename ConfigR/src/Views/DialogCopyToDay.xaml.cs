/*
 * Code-behind for a popup page, derived from Controls.CustomPopupPage, whose layout comes from
 * XAML compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogCopyToDay : Controls.CustomPopupPage
    {
        public DialogCopyToDay()
        {
            // Builds the controls declared in the XAML, so it must run before any of them are
            // used.
            InitializeComponent();
        }
    }
}
