using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ConfigR.ViewModels;
using MobileControls.Common.Utils;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.ProgressBar;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilesPage : ContentPage
    {
        SfBorder border;
        SfCircularProgressBar progressbar;

        public ProfilesPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            progressbar = new SfCircularProgressBar();
            border = new SfBorder()
            {
                BorderColor = Color.LightGray,
                BackgroundColor = Color.White,
                CornerRadius = 35,
                Content = progressbar,
                BorderWidth = 0.2
            };
            
            progressbar.SegmentCount = 10;
            progressbar.IndicatorInnerRadius = .5;
            progressbar.IndicatorOuterRadius = .7;
            progressbar.ShowProgressValue = false;
            progressbar.GapWidth = 0.5;
            progressbar.WidthRequest = 70;
            progressbar.HeightRequest = 55;
            progressbar.IndeterminateAnimationDuration = 750;
            progressbar.ProgressColor = Color.FromHex("#0098D6");
            progressbar.IsIndeterminate = true;

            // The factory builds a new ViewCell on each call, but every cell holds the same border
            // and progress bar, so the pulling and refreshing views show one shared indicator.
            var template = new DataTemplate(() => { return new ViewCell { View = border }; });

            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            pullToRefresh.Pulling += PullToRefresh_Pulling;
            pullToRefresh.PullingViewTemplate = template;
            pullToRefresh.RefreshingViewTemplate = template;
        }

        /// <summary>
        /// Async void event handler: any failure inside is caught and logged here, because nothing
        /// awaits this method.
        /// </summary>
        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {                
                // When the binding context is not a ProfilesPageViewModel, nothing reloads, but
                // the finally block still ends the refresh state.
                var vm = BindingContext as ProfilesPageViewModel;
                if (vm != null)
                {
                    // Pulling leaves the bar determinate at the pull fraction, so it is reset to
                    // zero and switched back to an endless spin while reloading.
                    progressbar.Progress = 0;
                    progressbar.IsIndeterminate = true;
                    pullToRefresh.IsRefreshing = true;

                    await vm.RefreshProfiles();

                    // These values replace the track radii that Pulling set (0.8 and 0.1), for the
                    // next time the bar shows.
                    progressbar.TrackInnerRadius = 0.1;
                    progressbar.TrackOuterRadius = 0.9;                                        
                }
            }
            catch (Exception ex)
            {
                // The logging task is discarded, so a slow or failing log write does not block the
                // handler.
                _ = Logger.LogException(ex, nameof(PullToRefresh_Refreshing), typeof(ProfilesPage).ToString());
            }
            finally
            {
                // Runs on success, failure or a missing view model, so the refresh indicator
                // always closes.
                pullToRefresh.IsRefreshing = false;
            }
        }

        private void PullToRefresh_Pulling(object sender, PullingEventArgs e)
        {
            progressbar.TrackInnerRadius = 0.8;
            progressbar.TrackOuterRadius = 0.1;
            progressbar.IsIndeterminate = false;
            progressbar.TrackColor = Color.White;
            // Progress is taken as an absolute value, so a reading of -0.4 shows as 0.4.
            double progress = Math.Abs(e.Progress);
            progressbar.Progress = progress;
            // Sets the value directly, then animates toward the same value with CubicInOut easing.
            progressbar.SetProgress(progress, 1, Easing.CubicInOut);            
        }
    }
}
