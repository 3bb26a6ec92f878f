/*
 * Builds, in code, the list cell for one appliance item. A white product grid holds the appliance
 * icon, the heater name and model with an update badge, a date, and a second row for a linked wall
 * controller that can be tapped. Every value is bound by path to the cell's binding context, so
 * the same tree serves any item. Styles come from FindStaticResource and the tap command's source
 * from FindByName. Both search parentValues in order, so that array must be set before
 * LoadDataTemplate runs.
 */
namespace ConfigR.Views {
    using System;
    using FFImageLoading.Forms;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using ConfigR.Common.Util;

    public partial class ProductsPage : ContentPage {

        private sealed partial class ApplianceCellTemplate {
            internal ProductsPage root;
            /// <summary>
            /// Ordered chain of objects searched for style resources and named elements; the first
            /// match wins, and a null array makes the foreach in either lookup throw.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Returns a new ViewCell on each call with no item data set. A missing style key or a
            /// missing "Page" name throws InvalidOperationException here, so the cell cannot be
            /// built without them.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new ViewCell();

                var cellGrid = new Grid {
                    Padding = new Thickness(0)
                };

                var productGrid = new Grid {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = new Color(1, 1, 1, 1),
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    RowSpacing = 0
                };
                // Two auto-height rows: row 0 holds the heater details and date, row 1 holds the
                // optional wall controller block.
                productGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                productGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Columns are 70 for the icon, star for text and 80 for the date; on a 400-wide
                // cell the middle column gets 400 - 70 - 80 = 250.
                productGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
                productGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                productGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

                var productIcon = new CachedImage {
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center
                };
                // No row or column is set, so the icon sits in row 0, column 0 by grid defaults.
                productIcon.SetBinding(CachedImage.SourceProperty, "ProductIcon");
                productGrid.Children.Add(productIcon);

                // Vertical padding of 15 above and below sets the height of the heater row, since
                // that row is auto-sized.
                var heaterGrid = new Grid {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 15, 0, 15),
                    RowSpacing = 0
                };
                Grid.SetColumn(heaterGrid, 1);
                heaterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                heaterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var friendlyNameLabel = new Label {
                    AutomationId = "lblFriendlyName",
                    Style = (Style)FindStaticResource("listTitleText"),
                    Margin = new Thickness(0, 0, 0, 2)
                };
                Grid.SetRow(friendlyNameLabel, 0);
                friendlyNameLabel.SetBinding(Label.TextProperty, "HeaterFriendlyName");
                heaterGrid.Children.Add(friendlyNameLabel);

                var heaterModelStack = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 2, 0, 0)
                };
                Grid.SetRow(heaterModelStack, 1);

                var modelLabel = new Label {
                    AutomationId = "lblModel",
                    Style = (Style)FindStaticResource("listSubtitleText")
                };
                modelLabel.SetBinding(Label.TextProperty, "Heater.ApplianceModel");
                heaterModelStack.Children.Add(modelLabel);

                var heaterUpdateLabel = new Label {
                    AutomationId = "lblModel",
                    Text = (string)((IMarkupExtension)new TranslateExtension { Text = "NewUpdate" }).ProvideValue(null),
                    Style = (Style)FindStaticResource("boldBlueColoredLabel")
                };
                // The badge appears only when the nested firmware flag on the item's heater is
                // true.
                heaterUpdateLabel.SetBinding(VisualElement.IsVisibleProperty, "Heater.FirmwareDetails.HasNewFirmware");
                heaterModelStack.Children.Add(heaterUpdateLabel);

                heaterGrid.Children.Add(heaterModelStack);
                productGrid.Children.Add(heaterGrid);

                var dateStack = new StackLayout {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 0, 15, 0)
                };
                // Column 2 is the fixed 80-wide date column; the dateLabel is right-aligned inside
                // it with a 15 right margin.
                Grid.SetColumn(dateStack, 2);
                Grid.SetRow(dateStack, 0);

                var dateLabel = new Label {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)FindStaticResource("lightColorLabel"),
                    Margin = new Thickness(0, 0, 0, 0)
                };
                dateLabel.SetBinding(Label.TextProperty, "DisplayDateString");
                dateStack.Children.Add(dateLabel);

                productGrid.Children.Add(dateStack);

                var wallControllerGrid = new Grid {
                    AutomationId = "itemSelectWallController",
                    Padding = new Thickness(0, 0, 0, 15),
                    Margin = new Thickness(0, -3, 0, 0),
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Row 1 spanning columns 1 and 2 lets the wall controller text use both the text
                // and date widths, leaving the icon column empty in that row.
                Grid.SetRow(wallControllerGrid, 1);
                Grid.SetColumn(wallControllerGrid, 1);
                Grid.SetColumnSpan(wallControllerGrid, 2);
                // The whole second row, tap target included, is hidden unless the item reports it
                // is linked to a wall controller.
                wallControllerGrid.SetBinding(VisualElement.IsVisibleProperty, "LinkedToWallController");
                // Inner layout: a 33-wide icon column and a star text column with two auto rows.
                wallControllerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33) });
                wallControllerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                wallControllerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                wallControllerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var wallControllerTap = new TapGestureRecognizer();
                // The command comes from the binding context of the element named "Page" rather
                // than from the item, because the cell's own context is the list item.
                wallControllerTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.ToolkitWallControllerSelectedCommand", source: FindByName("Page")));
                // The path "." passes the bound list item itself as the command parameter.
                wallControllerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                wallControllerGrid.GestureRecognizers.Add(wallControllerTap);

                var wallControllerIcon = new CachedImage {
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                wallControllerIcon.SetBinding(CachedImage.SourceProperty, "WallControllerProductIcon");
                // Spanning both inner rows centres the icon vertically beside the name and the
                // model line.
                Grid.SetRowSpan(wallControllerIcon, 2);
                wallControllerGrid.Children.Add(wallControllerIcon);

                var wallControllerNameLabel = new Label {
                    AutomationId = "lblWCFriendlyName",
                    Style = (Style)FindStaticResource("listTitleText"),
                    Margin = new Thickness(0, 0, 0, 2)
                };
                Grid.SetColumn(wallControllerNameLabel, 1);
                Grid.SetRow(wallControllerNameLabel, 0);
                wallControllerNameLabel.SetBinding(Label.TextProperty, "WallControllerFriendlyName");
                wallControllerGrid.Children.Add(wallControllerNameLabel);

                var wallControllerModelStack = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 2, 0, 0),
                    Spacing = 10d
                };
                Grid.SetColumn(wallControllerModelStack, 1);
                Grid.SetRow(wallControllerModelStack, 1);

                var wallControllerModelLabel = new Label {
                    AutomationId = "lblWCModel",
                    Style = (Style)FindStaticResource("listSubtitleText")
                };
                wallControllerModelLabel.SetBinding(Label.TextProperty, "WallController.ApplianceModel");
                wallControllerModelStack.Children.Add(wallControllerModelLabel);

                var wallControllerUpdateLabel = new Label {
                    AutomationId = "lblModel",
                    Text = (string)((IMarkupExtension)new TranslateExtension { Text = "NewUpdate" }).ProvideValue(null),
                    Style = (Style)FindStaticResource("boldBlueColoredLabel")
                };
                wallControllerUpdateLabel.SetBinding(VisualElement.IsVisibleProperty, "WallController.FirmwareDetails.HasNewFirmware");
                wallControllerModelStack.Children.Add(wallControllerUpdateLabel);

                wallControllerGrid.Children.Add(wallControllerModelStack);
                productGrid.Children.Add(wallControllerGrid);
                cellGrid.Children.Add(productGrid);

                // The zero-padding outer grid wraps the product grid and becomes the cell's view.
                cell.View = cellGrid;
                return cell;
            }

            private object FindStaticResource(string key) {
                // Each parent is checked in array order, either through a VisualElement's
                // Resources or as a ResourceDictionary; other object types are skipped.
                foreach (var parent in parentValues) {
                    object value;
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out value))
                        return value;
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                        return value;
                }
                // Application resources are the last fallback and are skipped when there is no
                // current application.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;
                // Reaching here means no source held the key, so cell construction fails rather
                // than using an unstyled control.
                throw new InvalidOperationException($"StaticResource not found for key {key}");
            }

            private object FindByName(string name) {
                // Only BindableObjects with a name scope are searched, and the first scope that
                // resolves the name is used.
                foreach (var parent in parentValues) {
                    if (parent is BindableObject bindable) {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                // Thrown when no parent's name scope contains the name; LoadDataTemplate then
                // fails while binding the tap command.
                throw new InvalidOperationException($"Can not find the object referenced by `{name}`");
            }
        }
    }
}
