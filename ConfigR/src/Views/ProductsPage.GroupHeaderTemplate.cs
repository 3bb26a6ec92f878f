/*
 * Builds the header template for a grouped list: each header is a bold label bound to the group's
 * Key inside a padded grey stack, with cell height and top margin set per platform.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    public partial class ProductsPage : ContentPage
    {
        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory runs for each header cell created, so every cell gets its own label and
            // layout.
            return new DataTemplate(() =>
            {
                var cellHeight = new OnPlatform<double>
                {
                    Android = 60d,
                    iOS = 40d
                };

                // On iOS the layout is pulled up 20 units; on Android it sits flush.
                var layoutMargin = new OnPlatform<Thickness>
                {
                    Android = new Thickness(0d, 0d, 0d, 0d),
                    iOS = new Thickness(0d, -20d, 0d, 0d)
                };

                var headerLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14d,
                    TextColor = Color.FromHex("#5B6F81"),
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // "Key" resolves against each group's binding context, so a group without a Key
                // property shows no text.
                headerLabel.SetBinding(Label.TextProperty, "Key");

                var headerLayout = new StackLayout
                {
                    Padding = new Thickness(16d, 16d, 16d, 16d),
                    BackgroundColor = Color.FromHex("#F6F6F6"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = layoutMargin
                };
                headerLayout.Children.Add(headerLabel);

                return new ViewCell
                {
                    Height = cellHeight,
                    View = headerLayout
                };
            });
        }
    }
}
