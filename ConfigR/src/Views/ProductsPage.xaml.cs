/*
 * Runs a product list page with a search box and a pull-to-refresh control. The control's pulling
 * and refreshing indicator is one circular progress bar inside a rounded border, built in code.
 * Search text goes to the view model only when the binding context is a ProductsPageViewModel.
 * Focusing the box shows a dismiss overlay. Pulling shows a filling gauge, and a refresh shows a
 * spinner while the view model reloads appliances.
 */
using ConfigR.ViewModels;
using MobileControls.Common.Utils;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.ProgressBar;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsPage : ContentPage
    {
        /// <summary>
        /// One border and bar pair is shared by both indicator templates, so settings made while
        /// pulling carry over into refreshing.
        /// </summary>
        SfBorder border;
        SfCircularProgressBar progressbar;

        public ProductsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            SearchEntry.TextChanged += SearchEntry_TextChangedAsync;
            SearchEntry.Unfocused += SearchEntry_Unfocused;
            this.SearchEntry.Focused += SearchEntry_Focused;

            progressbar = new SfCircularProgressBar();
            border = new SfBorder();

            border.BorderColor = Color.LightGray;
            border.BackgroundColor = Color.White;
            border.CornerRadius = 35;

            border.Content = progressbar;
            border.BorderWidth = 0.2;
            progressbar.SegmentCount = 10;
            progressbar.IndicatorInnerRadius = 0.5;
            progressbar.IndicatorOuterRadius = 0.7;
            progressbar.ShowProgressValue = false;
            progressbar.GapWidth = 0.5;
            progressbar.WidthRequest = 70;
            progressbar.HeightRequest = 55;
            progressbar.IndeterminateAnimationDuration = 750;

            progressbar.ProgressColor = Color.FromHex("#0098D6");
            progressbar.IsIndeterminate = true;

            // Each call returns the same border field, not a new view, so the pulling and
            // refreshing states show one control instance.
            var template = new DataTemplate(() =>
            {
                return new ViewCell() { View = border };
            });

            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            pullToRefresh.Pulling += PullToRefresh_Pulling;

            this.pullToRefresh.PullingViewTemplate = template;
            this.pullToRefresh.RefreshingViewTemplate = template;
        }

        private void SearchEntry_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                // The overlay is visible only while the box has focus; tapping it unfocuses the
                // box.
                grdDismissKeyboard.IsVisible = true;
            }
            catch
            {

            }
        }

        private void SearchEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                grdDismissKeyboard.IsVisible = false;
            }
            catch
            {

            }
        }

        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {
                var viewmodel = this.BindingContext;

                ProductsPageViewModel vm = viewmodel as ProductsPageViewModel;

                if (vm != null)
                {
                    // Resetting progress and switching to indeterminate clears the gauge state
                    // left by PullToRefresh_Pulling.
                    this.progressbar.Progress = 0;
                    this.progressbar.IsIndeterminate = true;
                    this.pullToRefresh.IsRefreshing = true;

                    await vm.RefreshAppliances();

                    // These track radii are set only after the reload finishes; Pulling sets its
                    // own values on the next pull.
                    progressbar.TrackInnerRadius = 0.1;
                    progressbar.TrackOuterRadius = 0.9;
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, "PullToRefresh_Refreshing", GetType().ToString());
            }
            finally
            {
                // Runs even when the reload throws or the binding context is not the expected view
                // model, so the indicator is always dismissed.
                this.pullToRefresh.IsRefreshing = false;
            }
        }

        private void PullToRefresh_Pulling(object sender, Syncfusion.SfPullToRefresh.XForms.PullingEventArgs e)
        {
            progressbar.TrackInnerRadius = 0.8;
            progressbar.TrackOuterRadius = 0.1;
            progressbar.IsIndeterminate = false;
            progressbar.TrackColor = Color.White;
            // The absolute value keeps the fill non-negative; for example, -0.4 becomes 0.4.
            var progress = Math.Abs(e.Progress);
            this.progressbar.Progress = progress;
            this.progressbar.SetProgress(progress, 1, Easing.CubicInOut);
        }

        private void SearchEntry_TextChangedAsync(object sender, TextChangedEventArgs e)
        {
            // Set before the view model check, so the image follows the text even without a view
            // model.
            SearchImage.IsVisible = !string.IsNullOrEmpty(SearchEntry.Text);
            try
            {
                ProductsPageViewModel vm = BindingContext as ProductsPageViewModel;

                if (vm != null)
                {
                    // Called on every text change, including when the box is cleared to empty.
                    vm.SearchCommand(SearchEntry.Text);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "SearchEntry_TextChangedAsync", GetType().ToString());
            }
        }

        private void DismissKeyboard_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Unfocusing raises Unfocused, which hides the overlay again.
                this.SearchEntry.Unfocus();
            }
            catch
            {

            }
        }
    }
}
