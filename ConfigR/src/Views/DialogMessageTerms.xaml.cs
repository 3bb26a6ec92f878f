/*
 * Defines a popup page whose layout comes from its compiled XAML, loaded by the constructor.
 */
using ConfigR.Controls;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogMessageTerms : CustomPopupPage
    {
        public DialogMessageTerms()
        {
            InitializeComponent();
        }
    }
}
