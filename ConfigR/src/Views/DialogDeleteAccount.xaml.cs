/*
 * Subclass of CustomPopupPage whose content is defined in its compiled XAML markup.
 */
using ConfigR.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogDeleteAccount : CustomPopupPage
    {
        /// <summary>
        /// Loads the controls declared in the XAML markup.
        /// </summary>
        public DialogDeleteAccount() => InitializeComponent();
    }
}
