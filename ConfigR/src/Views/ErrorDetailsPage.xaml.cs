/*
 * Shows a product fault's solution steps on a page with no navigation bar. When Prism navigates
 * here, it calls Initialize with the navigation parameters. If a "productFault" entry is present,
 * each entry of its FaultSolutionDetail becomes a bold label inside a white, padded row, and that
 * row is added to stkResolutions.
 */
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ConfigR.Common.Effects;
using ConfigR.Common.Util;
using MobileControls.Controls;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorDetailsPage : ContentPage, IInitialize
    {
        public ErrorDetailsPage()
        {
            // This must run before Initialize so that stkResolutions exists when rows are added to
            // it.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Without this key the method adds nothing.
            if(parameters.ContainsKey("productFault"))
            {
                var productFault = parameters.GetValue<Model.ProductFault>("productFault");
                // Rows are appended in list order, and nothing is cleared first, so a repeated
                // call adds the rows again.
                foreach(var res in productFault.FaultSolutionDetail)
                {
                    var stkSol = new StackLayout()
                    {
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        BackgroundColor=Color.White,
                        Margin=new Thickness(0),
                        Padding=new Thickness(15,10,15,10)
                    };
                    Label lblIndex = new Label()
                    {
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        VerticalOptions=LayoutOptions.Center,
                        Text=res,
                        FontSize=16,
                        FontAttributes=FontAttributes.Bold
                    };

                    stkSol.Children.Add(lblIndex);

                    stkResolutions.Children.Add(stkSol);
                }
            }
        }
    }
}
