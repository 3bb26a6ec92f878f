/*
 * Builds the visual cell for one schedule period row: a delete button, the period's time, and its
 * temperature with unit, all laid out in a single-row grid. LoadDataTemplate creates the controls
 * and binds them partly to the row item and partly to the enclosing page. The page is found
 * through the name scopes of the objects in parentValues. Styles and converters are looked up in
 * those objects' resources first, then in the application's resources. parentValues must therefore
 * be filled before LoadDataTemplate is called.
 */
#pragma warning disable 1591
#pragma warning disable 0612
#pragma warning disable 0114
#nullable disable

using System.Collections.Generic;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConfigR.Views {
    
    
    public partial class ScheduleDetailsPage : global::Xamarin.Forms.ContentPage {
        private sealed partial class PeriodCellTemplate {
            /// <summary>
            /// Ancestor objects, searched from first to last, both when resolving resource keys and
            /// when resolving element names.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Returns a new ViewCell on every call, so no control instance is shared between rows.
            /// </summary>
            internal object LoadDataTemplate() {
                var viewCell = new ViewCell();
                // Each cell gets its own name scope, so names registered inside one cell cannot
                // clash with those of other cells.
                NameScope.SetNameScope(viewCell, new NameScope());
                // The page serves as the binding source for the commands and the unit label, so
                // these read the page's BindingContext instead of the row item. If no ancestor
                // scope knows the name, this throws and no cell is built.
                var page = FindByName("Page");

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(10, 0, 20, 0),
                    RowSpacing = 0
                };
                // One fixed-height row. Column 0 has a fixed width for the delete icon, and
                // columns 1 and 2 split the remaining width equally.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(68) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var deleteFrame = new Frame
                {
                    AutomationId = "btnDeletePeriod",
                    Style = (Style)FindResource("transparentFrame"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(deleteFrame, 0);
                var deleteTap = new TapGestureRecognizer();
                // The command comes from the page's view model, while the parameter binding "."
                // passes the row's own item, so DeletePeriod learns which period was tapped.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeletePeriod", source: page));
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deleteFrame.GestureRecognizers.Add(deleteTap);

                var cancelImage = new CachedImage
                {
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ic_cancel"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 24,
                    WidthRequest = 24
                };
                // Recolours the icon to solid black, whatever colours the source image has.
                cancelImage.Transformations.Add(new TintTransformation { HexColor = "#000000", EnableSolidColor = true });
                deleteFrame.Content = cancelImage;
                grid.Children.Add(deleteFrame);

                var timeStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(timeStack, 1);
                var timeLabel = new Label
                {
                    Style = (Style)FindResource("mediumDarkColorLabel"),
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                // Bound to the row item, so the text follows that item's FormattedTime.
                timeLabel.SetBinding(Label.TextProperty, new Binding("FormattedTime"));
                timeStack.Children.Add(timeLabel);
                grid.Children.Add(timeStack);

                var temperatureStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 2,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(temperatureStack, 2);
                var temperatureLabel = new Label
                {
                    Style = (Style)FindResource("lightColorLabel")
                };
                // The raw Temperature passes through the converter resource before display. A
                // missing converter key throws during template load.
                temperatureLabel.SetBinding(Label.TextProperty, new Binding("Temperature", converter: (IValueConverter)FindResource("TemperatureInCorrectUnitConverter")));
                temperatureStack.Children.Add(temperatureLabel);
                var unitLabel = new Label
                {
                    Style = (Style)FindResource("lightColorLabel")
                };
                // The unit comes from the page's view model rather than the item, so every row
                // shows the same unit.
                unitLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.TempUnit", source: page));
                temperatureStack.Children.Add(unitLabel);
                grid.Children.Add(temperatureStack);

                var changeTimeFrame = new Frame
                {
                    Style = (Style)FindResource("transparentFrame"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    AutomationId = "btnChangeTime"
                };
                // The frame spans columns 1 and 2 and is added after the time and temperature
                // stacks, so it lies over both and catches taps anywhere on them. Column 0 stays
                // with the delete frame.
                Grid.SetColumnSpan(changeTimeFrame, 2);
                Grid.SetColumn(changeTimeFrame, 1);
                Grid.SetRow(changeTimeFrame, 0);
                var changeTimeTap = new TapGestureRecognizer();
                changeTimeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ChangeTimeCommand", source: page));
                changeTimeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                changeTimeFrame.GestureRecognizers.Add(changeTimeTap);
                grid.Children.Add(changeTimeFrame);

                viewCell.View = grid;
                return viewCell;
            }

            /// <summary>
            /// The first VisualElement in parentValues whose Resources contain the key wins. Other
            /// entries are skipped. After that, the application resources are tried. If the key is
            /// in neither place, a KeyNotFoundException is thrown.
            /// </summary>
            private object FindResource(string key) {
                foreach (var value in parentValues)
                {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                        return resource;
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationResource))
                    return applicationResource;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Returns the first non-null match found in parentValues' name scopes. Objects without
            /// a name scope are skipped through the null-conditional call.
            /// </summary>
            private object FindByName(string name) {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                // Throwing here instead of returning null makes a missing name fail while the
                // template loads, not later inside a binding.
                throw new KeyNotFoundException($"Can not find the object referenced by `{name}`");
            }
        }
    }
}
