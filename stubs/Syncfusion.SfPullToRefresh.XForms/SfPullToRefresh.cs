// Stand-in for Syncfusion.SfPullToRefresh.XForms: SfPullToRefresh is a Xamarin.Forms RefreshView. A pull is
// made as on any RefreshView, by setting IsRefreshing to true: Pulling is raised at full progress (100),
// then Refreshing. PullableContent is the RefreshView's Content.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType { SlideOnTop, Push }

    public class PullingEventArgs : EventArgs
    {
        public PullingEventArgs(double progress)
        {
            Progress = progress;
        }

        public double Progress { get; }
    }

    public class SfPullToRefresh : RefreshView
    {
        public SfPullToRefresh()
        {
            base.Refreshing += (sender, e) =>
            {
                Pulling?.Invoke(this, new PullingEventArgs(100));
                Refreshing?.Invoke(this, e);
            };
        }

        public new event EventHandler Refreshing;
        public event EventHandler<PullingEventArgs> Pulling;

        public View PullableContent { get => Content; set => Content = value; }
        public DataTemplate PullingViewTemplate { get; set; }
        public DataTemplate RefreshingViewTemplate { get; set; }
        public TransitionType TransitionMode { get; set; }
        public Color ProgressBackgroundColor { get; set; }
        public double ProgressStrokeWidth { get; set; }
        public double PullingThreshold { get; set; }
        public double RefreshContentHeight { get; set; }
        public double RefreshContentWidth { get; set; }
        public double RefreshContentThreshold { get; set; }
    }
}
