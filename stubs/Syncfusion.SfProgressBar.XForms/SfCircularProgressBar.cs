// Stand-in for Syncfusion.SfProgressBar.XForms: the circular progress bar is a Xamarin.Forms ProgressBar
// whose Progress runs from 0 to 100.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public class SfCircularProgressBar : Xamarin.Forms.ProgressBar
    {
        public new double Progress { get => base.Progress * 100; set => base.Progress = value / 100; }
        public int SegmentCount { get; set; }
        public double IndicatorInnerRadius { get; set; }
        public double IndicatorOuterRadius { get; set; }
        public double TrackInnerRadius { get; set; }
        public double TrackOuterRadius { get; set; }
        public double GapWidth { get; set; }
        public bool ShowProgressValue { get; set; }
        public bool IsIndeterminate { get; set; }
        public double IndeterminateAnimationDuration { get; set; }
        public Color TrackColor { get; set; }

        /// <summary>
        /// Duration and easing are ignored and the value is set at once, whereas Syncfusion
        /// animates to it.
        /// </summary>
        public void SetProgress(double progress, double animationDuration, Easing easing)
        {
            Progress = progress;
        }
    }
}
