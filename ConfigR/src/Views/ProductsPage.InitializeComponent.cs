/*
 * Builds the products page's view tree in code: a gradient background, a header with a search box,
 * a context-menu icon and a product count, then a pull-to-refresh grouped list with a
 * dismiss-keyboard overlay and an empty-state view, and a faint rotated environment watermark.
 * Named elements are registered in the page's name scope and copied into fields before Content is
 * set.
 */
using ConfigR.Common.Behaviors;
using ConfigR.Common.Effects;
using ConfigR.Common.Util;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using MobileControls.Common.Converters;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.Graphics;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    public partial class ProductsPage : ContentPage
    {
        /// <summary>
        /// These fields are assigned only at the end of InitializeComponent, so they stay null
        /// until it has run.
        /// </summary>
        private ProductsPage Page;
        private CachedImage SearchImage;
        private Entry SearchEntry;
        private SfPullToRefresh pullToRefresh;
        private ListView lstToolkitAppliances;
        private Grid grdDismissKeyboard;
        private ContentView vwNoProducts;

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("NegateBooleanConverter", new NegateBooleanConverter());

            var rootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                Padding = new Thickness(0)
            };

            var gradientBrush = new SfLinearGradientBrush
            {
                StartPoint = new Point(0, 0.6),
                EndPoint = new Point(1, 0.6)
            };
            gradientBrush.GradientStops.Add(new SfGradientStop { Color = Color.FromHex("#083377"), Offset = 0 });
            gradientBrush.GradientStops.Add(new SfGradientStop { Color = Color.FromHex("#003DA5"), Offset = 1 });
            rootGrid.Children.Add(new SfGradientView { BackgroundBrush = gradientBrush });

            var mainStack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.Transparent
            };
            mainStack.Effects.Add(new SafeAreaPaddingEffect());

            var headerGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 78 },
                    new RowDefinition { Height = 56 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 60 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 60 }
                }
            };

            var searchLayout = new SfTextInputLayout
            {
                InputViewPadding = new Thickness(5),
                ContainerType = ContainerType.Filled,
                ContainerBackgroundColor = Color.FromHex("#3462AB"),
                OutlineCornerRadius = 20,
                FocusedColor = Color.Transparent,
                UnfocusedColor = Color.Transparent,
                LeadingViewPosition = ViewPosition.Inside,
                Margin = new Thickness(0, 17, 0, 0)
            };
            Grid.SetRow(searchLayout, 0);
            Grid.SetColumn(searchLayout, 1);

            var searchImage = new CachedImage
            {
                AutomationId = "btnClearSearchBox",
                Source = "ic_cancel",
                Aspect = Aspect.AspectFit,
                IsVisible = false
            };
            var cancelSearchTap = new TapGestureRecognizer();
            cancelSearchTap.SetBinding(TapGestureRecognizer.CommandProperty, "CancelSearch");
            searchImage.GestureRecognizers.Add(cancelSearchTap);
            searchLayout.TrailingView = searchImage;

            searchLayout.LeadingView = new CachedImage
            {
                Source = "ic_cancel",
                IsVisible = false
            };

            var searchEntry = new Entry
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Style = GetStyle("searchBarText"),
                Placeholder = Translate("SearchProducts"),
                PlaceholderColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };
            searchEntry.SetBinding(Entry.TextProperty, "SearchedText");
            searchEntry.HeightRequest = 44;
            searchEntry.WidthRequest = 236;
            searchEntry.AutomationId = "itemSearchBox";
            searchLayout.InputView = searchEntry;
            headerGrid.Children.Add(searchLayout);

            var contextFrame = new Frame
            {
                AutomationId = "btnOpenContext",
                Style = GetStyle("transparentFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            Grid.SetColumn(contextFrame, 2);

            var contextImage = new CachedImage
            {
                Source = "ic_more",
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 36, 0, 0)
            };
            Grid.SetRow(contextImage, 0);
            contextImage.Transformations.Add(new TintTransformation { HexColor = "#FFFFFF", EnableSolidColor = true });
            var openContextTap = new TapGestureRecognizer();
            openContextTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenContextCommand");
            contextImage.GestureRecognizers.Add(openContextTap);
            contextFrame.Content = contextImage;
            headerGrid.Children.Add(contextFrame);

            var productCountLabel = new Label
            {
                Margin = new Thickness(18, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                Style = GetStyle("appSubHeading")
            };
            Grid.SetRow(productCountLabel, 1);
            Grid.SetColumnSpan(productCountLabel, 2);
            Grid.SetColumn(productCountLabel, 0);
            productCountLabel.SetBinding(Label.TextProperty, "NoOfProducts");
            headerGrid.Children.Add(productCountLabel);
            mainStack.Children.Add(headerGrid);

            var contentGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#F6F6F6")
            };

            var refreshView = new SfPullToRefresh
            {
                ProgressBackgroundColor = Color.FromHex("#0098D6"),
                RefreshContentHeight = 50,
                RefreshContentWidth = 50,
                TransitionMode = TransitionType.SlideOnTop,
                PullingThreshold = 100,
                RefreshContentThreshold = 40,
                ProgressStrokeWidth = 8,
                IsRefreshing = false,
                AutomationId = "itemRefresh"
            };

            var listGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                Padding = Device.RuntimePlatform == Device.iOS
                    ? new Thickness(0, 20, 0, 0)
                    : new Thickness(0, 0, 0, 0)
            };

            var appliancesList = new ListView
            {
                AutomationId = "itemSelectAppliance",
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.FromHex("#ECECEC"),
                BackgroundColor = Color.FromHex("#F6F6F6")
            };
            appliancesList.SetBinding(ListView.ItemsSourceProperty, "ToolkitAppliances");
            appliancesList.IsGroupingEnabled = true;
            appliancesList.SetBinding(ItemTappedAttached.CommandProperty, "ToolkitApplianceSelectedCommand");
            appliancesList.SetBinding(ListView.SelectedItemProperty, "SelectedToolkitAppliance", BindingMode.TwoWay);
            appliancesList.SetValue(
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.GroupHeaderStyleProperty,
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.GroupHeaderStyle.Grouped);
            appliancesList.Footer = new Label();

            appliancesList.GroupHeaderTemplate = CreateGroupHeaderTemplate();

            var applianceLoader = new ApplianceCellTemplate { root = this };
            var applianceTemplate = new DataTemplate(applianceLoader.LoadDataTemplate);
            applianceLoader.parentValues = new object[] { applianceTemplate, appliancesList, listGrid, refreshView, contentGrid, mainStack, rootGrid, this };
            appliancesList.ItemTemplate = applianceTemplate;
            listGrid.Children.Add(appliancesList);

            var dismissKeyboardGrid = new Grid
            {
                AutomationId = "btnDismissKeyboard",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            var dismissKeyboardTap = new TapGestureRecognizer();
            dismissKeyboardTap.Tapped += DismissKeyboard_Tapped;
            dismissKeyboardGrid.GestureRecognizers.Add(dismissKeyboardTap);
            listGrid.Children.Add(dismissKeyboardGrid);

            var noProductsView = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            noProductsView.SetBinding(IsVisibleProperty, "HasNoProducts");

            var noProductsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            noProductsGrid.Children.Add(new CachedImage
            {
                Source = "ic_poductempty",
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 40)
            });

            var noProductsStack = new StackLayout
            {
                Padding = new Thickness(50, 0, 50, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(noProductsStack, 1);
            noProductsStack.Children.Add(new Label
            {
                Text = Translate("NoProductsUppercase"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetStyle("mediumDarkColorLabel")
            });
            noProductsStack.Children.Add(new Label
            {
                Text = Translate("NoProductsDetail"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetStyle("lightColorLabel")
            });
            noProductsGrid.Children.Add(noProductsStack);
            noProductsView.Content = noProductsGrid;
            listGrid.Children.Add(noProductsView);

            refreshView.PullableContent = listGrid;
            contentGrid.Children.Add(refreshView);
            mainStack.Children.Add(contentGrid);
            rootGrid.Children.Add(mainStack);

            var environmentLabel = new Label();
            environmentLabel.SetBinding(Label.TextProperty, "Environment");
            environmentLabel.SetBinding(IsVisibleProperty, "EnvironmentVisible");
            environmentLabel.LineBreakMode = LineBreakMode.NoWrap;
            environmentLabel.InputTransparent = true;
            environmentLabel.FontSize = 100;
            environmentLabel.Rotation = 315;
            environmentLabel.TextColor = Color.Black;
            environmentLabel.Opacity = 0.05;
            environmentLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            environmentLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            rootGrid.Children.Add(environmentLabel);

            Xamarin.Forms.Internals.INameScope nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this)
                ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            RegisterElement(nameScope, "Page", this);
            RegisterElement(nameScope, "SearchImage", searchImage);
            RegisterElement(nameScope, "SearchEntry", searchEntry);
            RegisterElement(nameScope, "pullToRefresh", refreshView);
            RegisterElement(nameScope, "lstToolkitAppliances", appliancesList);
            RegisterElement(nameScope, "grdDismissKeyboard", dismissKeyboardGrid);
            RegisterElement(nameScope, "vwNoProducts", noProductsView);

            Page = this;
            SearchImage = searchImage;
            SearchEntry = searchEntry;
            pullToRefresh = refreshView;
            lstToolkitAppliances = appliancesList;
            grdDismissKeyboard = dismissKeyboardGrid;
            vwNoProducts = noProductsView;

            Content = rootGrid;
        }

        private static void RegisterElement(Xamarin.Forms.Internals.INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            // A StyleId that is already set is kept; otherwise the registered name becomes the
            // StyleId.
            if (element.StyleId == null)
                element.StyleId = name;
        }

        private static Style GetStyle(string key)
        {
            return (Style)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // The key passes through TranslateExtension with no service provider, and the result
            // is cast to string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
