/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
namespace ConfigR.Views
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AccountPage : global::Xamarin.Forms.ContentPage
    {
        public AccountPage()
        {
            // Builds the XAML-declared controls; they don't exist before this call.
            InitializeComponent();
        }
    }
}
