/*
 * Builds the ownership-transfer page in code: a header with a close tap target, a grid of
 * appliance details, a product image, an e-mail entry and two bottom tap targets. Everything binds
 * by path to the page's BindingContext, so CloseCommand, NextCommand, EmailAddress and the
 * Appliance properties must exist there. Styles come from page resources first, then application
 * resources, and text comes from TranslateExtension.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ConfigR.Common.Util;
using ConfigR.Common.Effects;
using ConfigR.ViewModels;
using FFImageLoading.Forms;
using MobileControls.Controls;
using MobileControls.Common.Converters;
using Syncfusion.XForms.TextInputLayout;


namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferOwnershipPage : ContentPage
    {
        private StackLayout mainLayout;
        private Grid grdHeader;
        private Entry txtEmailAddress;

        public TransferOwnershipPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resources is replaced before any FindStyle call, so page-level lookups find only the two
        /// converters and styles resolve from application resources. The entry's placeholder colour
        /// and the layout's error state both follow Appliance.Errors[FriendlyName].
        /// </summary>
        private void InitializeComponent()
        {
            var firstErrorToPlaceholderColorConverter = new BooleanToColorConverter
            {
                TrueColor = Color.FromHex("#C81C5D"),
                FalseColor = Color.FromHex("#AAAAAA")
            };
            Resources = new ResourceDictionary
            {
                { "FirstErrorToPlaceholderColorConverter", firstErrorToPlaceholderColorConverter },
                { "NegateBooleanConverter", new NegateBooleanConverter() }
            };

            // Header with close button and title
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseCommand");
            var closeFrame = new Frame
            {
                AutomationId = "btnClose",
                Style = FindStyle("transparentFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Content = new CachedImage
                {
                    Source = ImageSource.FromFile("ic_close"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                }
            };
            closeFrame.GestureRecognizers.Add(closeTap);

            var titleLabel = new Label
            {
                AutomationId = "lblTitle",
                Text = Translate("TransferOwnership"),
                Style = FindStyle("pageTitle"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(titleLabel, 1);

            grdHeader = new Grid
            {
                Padding = new Thickness(14, 0, 14, 0),
                RowDefinitions = { new RowDefinition { Height = 60 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 24 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 24 }
                }
            };
            grdHeader.Children.Add(closeFrame);
            grdHeader.Children.Add(titleLabel);

            // Appliance details
            var seriesRow = CreateDetailRow(1, "ProductName", "Appliance.Heater.FriendlyName");
            seriesRow.SetBinding(IsVisibleProperty, "Appliance.HasSeriesIdentifier");
            var wallControllerIdRow = CreateDetailRow(4, "WallControllerId", "Appliance.WallControllerId");
            wallControllerIdRow.SetBinding(IsVisibleProperty, "Appliance.LinkedToWallController");
            var wallControllerRow = CreateDetailRow(5, "WallController", "Appliance.WallControllerFriendlyName");
            wallControllerRow.SetBinding(IsVisibleProperty, "Appliance.LinkedToWallController");

            var detailsGrid = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 0, 10),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            detailsGrid.Children.Add(CreateDetailRow(0, "Model", "Appliance.Heater.ApplianceModel"));
            detailsGrid.Children.Add(seriesRow);
            detailsGrid.Children.Add(CreateDetailRow(2, "GDID", "Appliance.Heater.ApplianceId"));
            detailsGrid.Children.Add(CreateDetailRow(3, "BT", "Appliance.Heater.BleIdentifier"));
            detailsGrid.Children.Add(wallControllerIdRow);
            detailsGrid.Children.Add(wallControllerRow);

            // Product image and e-mail entry
            var productImage = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            productImage.SetBinding(CachedImage.SourceProperty, "ProductImage");

            var emailLabel = new Label
            {
                Text = Translate("Email"),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("boldLightColorLabel")
            };

            txtEmailAddress = new Entry
            {
                Placeholder = Translate("EnterEmail"),
                WidthRequest = 293,
                Style = FindStyle("roundedEntry"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                MaxLength = 64,
                AutomationId = "txtEmailAddress",
                HorizontalTextAlignment = TextAlignment.Center
            };
            txtEmailAddress.SetBinding(Entry.TextProperty, "EmailAddress");
            txtEmailAddress.SetBinding(Entry.PlaceholderColorProperty,
                new Binding("Appliance.Errors[FriendlyName]", converter: firstErrorToPlaceholderColorConverter));

            var emailInputLayout = new SfTextInputLayout
            {
                OutlineCornerRadius = 25,
                ContainerType = ContainerType.Filled,
                FocusedColor = Color.FromHex("#0098D6"),
                UnfocusedColor = Color.FromHex("#ECECEC"),
                ContainerBackgroundColor = Color.White,
                ErrorColor = Color.FromHex("#C81C5D"),
                InputViewPadding = new Thickness(10),
                InputView = txtEmailAddress
            };
            emailInputLayout.SetBinding(SfTextInputLayout.HasErrorProperty, "Appliance.Errors[FriendlyName]");

            var emailLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 15,
                Padding = new Thickness(0, 25, 0, 0),
                Children = { emailLabel, emailInputLayout }
            };

            var contentLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(28, 5, 28, 0),
                Spacing = 5,
                Children = { productImage, emailLayout }
            };

            // Bottom buttons
            var cancelButton = CreateBottomButton("btnCancel", new Label
            {
                Text = Translate("Cancel"),
                Style = FindStyle("bottomButtonLabel")
            }, "CloseCommand");

            var nextButton = CreateBottomButton("btnNext", new Label
            {
                Text = Translate("TransferOwnership"),
                Style = FindStyle("bottomButtonLabel"),
                TextColor = Color.FromHex("#0098D6")
            }, "NextCommand");
            Grid.SetColumn(nextButton, 1);

            var buttonsGrid = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(0),
                ColumnSpacing = 3,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            buttonsGrid.Children.Add(cancelButton);
            buttonsGrid.Children.Add(nextButton);

            var bodyLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Spacing = 0,
                Children = { contentLayout, buttonsGrid }
            };

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Children = { detailsGrid, bodyLayout }
                }
            };

            var pageLayout = new StackLayout
            {
                Style = FindStyle("fullHeightNoSpacing"),
                Children = { grdHeader, scrollView }
            };
            pageLayout.Effects.Add(new SafeAreaPaddingBottomEffect());

            var roundedView = new RoundedCornerView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            roundedView.SetValue(StackLayout.SpacingProperty, 0d);
            roundedView.Children.Add(pageLayout);

            mainLayout = new StackLayout
            {
                Style = FindStyle("mainLayout"),
                Children = { roundedView }
            };
            mainLayout.Effects.Add(new SafeAreaPaddingEffect());

            Content = mainLayout;
        }

        /// <summary>
        /// The row index only feeds Grid.SetRow, so the caller must place the result in a grid with
        /// enough rows; detailsGrid's six rows cover indices 0 to 5.
        /// </summary>
        private StackLayout CreateDetailRow(int row, string captionKey, string valuePath)
        {
            var caption = new Label
            {
                Text = Translate(captionKey),
                Style = FindStyle("boldBlackColoredLabel")
            };
            var value = new Label
            {
                Style = FindStyle("blackColoredLabel")
            };
            value.SetBinding(Label.TextProperty, valuePath);

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0, 2, 0, 2),
                Children = { caption, value }
            };
            Grid.SetRow(layout, row);
            return layout;
        }

        private static StackLayout CreateBottomButton(string automationId, Label label, string commandPath)
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);

            var button = new StackLayout
            {
                AutomationId = automationId,
                BackgroundColor = Color.White,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Children = { label }
            };
            button.GestureRecognizers.Add(tap);
            return button;
        }

        private Style FindStyle(string key)
        {
            // If a key is found but its value is not a Style, the method returns null without
            // checking application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }

        private static string Translate(string key)
        {
            // ProvideValue gets a null service provider; any non-string result becomes null.
            return ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null) as string;
        }
    }
}
