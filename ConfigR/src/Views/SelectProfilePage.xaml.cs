/*
 * Shows a pull-to-refresh page whose pull and refresh indicator is a circular progress bar inside
 * a rounded border. The constructor builds that single bordered bar and uses it for both the
 * pulling and refreshing templates. The Pulling handler makes the bar follow the pull distance.
 * The Refreshing handler switches the bar to a spinning state, awaits the view model's server
 * refresh and then ends the refresh. The back button is routed to the view model's close command.
 */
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
    public partial class SelectProfilePage : ContentPage
    {
        /// <summary>
        /// Both fields are shared by the two pull-to-refresh handlers, which reconfigure the same
        /// bar instance.
        /// </summary>
        private SfBorder border;
        private SfCircularProgressBar progressbar;

        public SelectProfilePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Intilizing progressbar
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
            // The factory returns the same border on every call, so the pulling and refreshing
            // views show one shared bar.
            var template = new DataTemplate(() => new ViewCell() { View = border });
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            pullToRefresh.Pulling += PullToRefresh_Pulling;
            pullToRefresh.PullingViewTemplate = template;
            pullToRefresh.RefreshingViewTemplate = template;
        }

        /// <summary>
        /// Returning true consumes the back press; if the binding context is not the view model,
        /// nothing happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as SelectProfilePageViewModel)?.CloseCommand.Execute(null);
            return true;
        }

        /// <summary>
        /// Event Triggered After Start Refreshing.
        /// </summary>
        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {
                var bindingContext = BindingContext;
                var vm = bindingContext as SelectProfilePageViewModel;
                if (vm != null)
                {
                    // Pulling left the bar determinate at the pull fraction, so it is reset before
                    // spinning.
                    progressbar.Progress = 0;
                    progressbar.IsIndeterminate = true;
                    pullToRefresh.IsRefreshing = true;
                    await vm.RefreshProfilesFromServer();
                    progressbar.TrackInnerRadius = 0.1;
                    progressbar.TrackOuterRadius = 0.9;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, because an exception escaping this async
                // void handler would not reach any caller.
                Logger.LogException(ex, nameof(PullToRefresh_Refreshing), typeof(SelectProfilePage).ToString());
            }
            finally
            {
                // This clears the indicator even after a failed refresh or when the binding
                // context is not the view model.
                pullToRefresh.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Event Triggered when pulling  the SfPullToRefresh.
        /// </summary>
        private void PullToRefresh_Pulling(object sender, PullingEventArgs e)
        {
            progressbar.TrackInnerRadius = 0.8;
            progressbar.TrackOuterRadius = 0.1;
            progressbar.IsIndeterminate = false;
            progressbar.TrackColor = Color.White;
            // A negative pull progress such as -0.4 is shown as 0.4.
            double pullingProgress = Math.Abs(e.Progress);
            progressbar.Progress = pullingProgress;
            progressbar.SetProgress(pullingProgress, 1, Easing.CubicInOut);
        }
    }
}
