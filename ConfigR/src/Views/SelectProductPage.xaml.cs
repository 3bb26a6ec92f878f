/*
 * Sets up a page whose pull-to-refresh gesture shows one circular, segmented progress bar inside a
 * rounded border, used for both the pulling and the refreshing view. While pulling, the bar is
 * determinate and follows the pull distance. During a refresh, it spins indeterminately while the
 * view model reloads appliances. The back button is routed to the view model's close command
 * instead of default navigation.
 */
using System;
using ConfigR.ViewModels;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectProductPage : ContentPage
    {
        /// <summary>
        /// Only one border exists, and both templates reuse it, so the handlers change the visible
        /// indicator through the progressbar field.
        /// </summary>
        Syncfusion.XForms.Border.SfBorder border;
        Syncfusion.XForms.ProgressBar.SfCircularProgressBar progressbar;
        
        public SelectProductPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            /* Initialize the SfCircularProgressBar */
            progressbar = new Syncfusion.XForms.ProgressBar.SfCircularProgressBar();
            /* Initialize the SfBorder */
            border = new Syncfusion.XForms.Border.SfBorder();
            /* Set the border color */
            border.BorderColor = Color.LightGray;
            border.BackgroundColor = Color.White;
            border.CornerRadius = 35;
            /* Set the content as circular progress bar */
            border.Content = progressbar;
            /* Set the border width */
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
            // Each call to the template makes a new ViewCell, but it wraps the same border
            // instance, so the pulling and refreshing views share one progress bar.
            var progressbarTemp = new DataTemplate(() =>
            {
                return new ViewCell
                {
                    View = border
                };
            });
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            pullToRefresh.Pulling += PullToRefresh_Pulling;
            pullToRefresh.PullingViewTemplate = progressbarTemp;
            pullToRefresh.RefreshingViewTemplate = progressbarTemp;
            
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is SelectProductPageViewModel vm)
            {
                vm.CloseCommand.Execute(null);
            }
            // Returning true consumes the back press, so nothing happens when BindingContext is
            // not this view model.
            return true;
        }

        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {
                if (BindingContext is SelectProductPageViewModel vm)
                {
                    // Clears the value left over from pulling and restarts the spinning animation
                    // for the duration of the await.
                    progressbar.Progress = 0;
                    progressbar.IsIndeterminate = true;
                    pullToRefresh.IsRefreshing = true;
                    await vm.RefreshAppliances();
                    // Undoes the narrow track radii set while pulling.
                    progressbar.TrackInnerRadius = 0.1;
                    progressbar.TrackOuterRadius = 0.9;
                }
            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex);
            }
            finally
            {
                // Runs after a failure too, so the refresh indicator is always dismissed.
                pullToRefresh.IsRefreshing = false;
            }
        }

        private void PullToRefresh_Pulling(object sender, PullingEventArgs e)
        {
            progressbar.TrackInnerRadius = 0.8;
            progressbar.TrackOuterRadius = 0.1;
            // Determinate mode lets the value follow the pull instead of spinning.
            progressbar.IsIndeterminate = false;
            progressbar.TrackColor = Color.White;
            // Takes the magnitude, so a reported -0.4 becomes 0.4.
            var progress = Math.Abs(e.Progress);
            progressbar.Progress = progress;
            progressbar.SetProgress(progress, 1, Easing.CubicInOut);
        }

    }
}
