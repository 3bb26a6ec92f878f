using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
	// This decorator tells Xamarin.Forms to build the following XAML file during project compilation.
	// It speeds up Xamarin.Forms apps by removing the need to load and parse the XAML at runtime.
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ControlPage : ContentPage
	{
		public ControlPage()
		{
			// Must run first so the compiled XAML builds the page's controls before anything else
			// touches them.
			InitializeComponent();

			// Hides the bar for this page only when it is hosted in a NavigationPage; other pages
			// keep theirs.
			NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
