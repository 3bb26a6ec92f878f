/*
 * Code-behind for a Xamarin.Forms view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogFailedWriteParameters
    {
        public DialogFailedWriteParameters()
        {
            // Builds the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
