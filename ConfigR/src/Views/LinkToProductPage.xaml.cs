/*
 * Builds, in code, a bordered circular progress bar and uses it as both the pulling view and the
 * refreshing view of the page's pull-to-refresh control. While the user pulls, the bar shows
 * determinate progress taken from the pull amount. On refresh it spins indeterminately while the
 * view model reloads toolkit appliances. Back presses are handed to the view model's close
 * command.
 */
using MobileControls.Common.Utils;
using System;
using ConfigR.ViewModels;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LinkToProductPage : ContentPage
	{
		SfCircularProgressBar progressbar;
		SfBorder border;

		public LinkToProductPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);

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

			// One template returning the same border instance serves both views, so bar settings
			// made in Pulling carry over into Refreshing.
			DataTemplate pullableDataTemplate = new DataTemplate(() =>
			{
				return new ViewCell { View = border };
			});

			pullToRefresh.Refreshing += PullToRefresh_Refreshing ;
			pullToRefresh.Pulling += PullToRefresh_Pulling ;
			pullToRefresh.PullingViewTemplate = pullableDataTemplate;
			pullToRefresh.RefreshingViewTemplate = pullableDataTemplate;
		}

		protected override bool OnBackButtonPressed()
		{
			if (BindingContext is LinkToProductPageViewModel vm)
			{
				vm.CloseCommand.Execute(null);
			}

			// Returning true cancels the default back navigation, even when the binding context is
			// not the expected view model.
			return true;
		}

		async void PullToRefresh_Refreshing(object sender, EventArgs e)
		{
			try
			{
				if (this.BindingContext is LinkToProductPageViewModel vm)
				{
					// Pulling left the bar determinate, so progress is reset and indeterminate
					// spinning restored before loading.
					progressbar.Progress = 0;
					progressbar.IsIndeterminate = true;
					pullToRefresh.IsRefreshing = true;
					await vm.GetToolkitAppliances();

					progressbar.TrackInnerRadius = 0.1;
					progressbar.TrackOuterRadius = 0.9;
				}
			}
			catch (Exception ex)
			{
				ex.LogException("PullToRefresh_Refreshing", typeof(LinkToProductPage).ToString());
			}
			finally
			{
				// Runs on success or failure, so the refresh indicator is always dismissed.
				pullToRefresh.IsRefreshing = false;
			}
		}

		void PullToRefresh_Pulling(object sender, PullingEventArgs e)
		{
			progressbar.TrackInnerRadius = 0.8;
			progressbar.TrackOuterRadius = 0.1;

			progressbar.IsIndeterminate = false;
			progressbar.TrackColor = Color.White;

			// Abs keeps the assigned progress non-negative.
			double progress = Math.Abs(e.Progress);
			progressbar.Progress = progress;
			progressbar.SetProgress(progress, 1, Easing.CubicInOut);
		}
	}
}
