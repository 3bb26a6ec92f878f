// Stand-in for Syncfusion.SfRangeSlider.XForms: the range slider shows a Xamarin.Forms Slider as its
// content. Moving that slider sets Value (snapped to TickFrequency steps when SnapsTo is StepValues);
// every change of Value raises ValueChanging.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfRangeSlider.XForms
{
    public enum Orientation { Horizontal, Vertical }

    public enum SnapsTo { None, Ticks, StepValues }

    public enum TickPlacement { None, TopLeft, BottomRight, Inline, Outside }

    public enum ToolTipPlacement { None, TopLeft, BottomRight }

    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class DragThumbEventArgs : EventArgs
    {
    }

    public class SfRangeSlider : ContentView
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum),
            typeof(double), typeof(SfRangeSlider), 0d, propertyChanged: (b, o, n) => ((SfRangeSlider)b).SyncSlider());
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum),
            typeof(double), typeof(SfRangeSlider), 100d, propertyChanged: (b, o, n) => ((SfRangeSlider)b).SyncSlider());
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value),
            typeof(double), typeof(SfRangeSlider), 0d, BindingMode.TwoWay, propertyChanged: OnValueChanged);
        public static readonly BindableProperty TickFrequencyProperty = BindableProperty.Create(nameof(TickFrequency),
            typeof(double), typeof(SfRangeSlider), 1d);

        readonly Slider _slider = new Slider();
        bool _syncing;

        public SfRangeSlider()
        {
            Content = _slider;
            _slider.ValueChanged += (s, e) =>
            {
                if (!_syncing)
                    Value = Snap(e.NewValue);
            };
            _slider.DragStarted += (s, e) => DragStarted?.Invoke(this, new DragThumbEventArgs());
            SyncSlider();
        }

        public event EventHandler<ValueEventArgs> ValueChanging;
        public event EventHandler<DragThumbEventArgs> DragStarted;

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double TickFrequency { get => (double)GetValue(TickFrequencyProperty); set => SetValue(TickFrequencyProperty, value); }
        /// <summary>
        /// Only StepValues snaps in this stub, whereas Syncfusion also snaps to ticks when SnapsTo
        /// is Ticks.
        /// </summary>
        public SnapsTo SnapsTo { get; set; }
        /// <summary>
        /// Orientation, ShowRange and the placement and colour settings are only stored. This stub
        /// always shows one horizontal Xamarin.Forms thumb, while Syncfusion can lay the slider out
        /// vertically and shows two range thumbs when ShowRange is set.
        /// </summary>
        public Orientation Orientation { get; set; }
        public bool ShowRange { get; set; }
        public TickPlacement TickPlacement { get; set; }
        public ToolTipPlacement ToolTipPlacement { get; set; }
        public Color KnobColor { get; set; }
        public Color TrackColor { get; set; }

        static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var rangeSlider = (SfRangeSlider)bindable;
            rangeSlider.SyncSlider();
            rangeSlider.ValueChanging?.Invoke(rangeSlider, new ValueEventArgs((double)newValue));
        }

        double Snap(double value)
        {
            if (SnapsTo != SnapsTo.StepValues || TickFrequency <= 0)
                return value;
            return Math.Min(Maximum, Minimum + Math.Round((value - Minimum) / TickFrequency) * TickFrequency);
        }

        // Xamarin.Forms' Slider refuses a Minimum that is not below its Maximum, so the bounds are passed on
        // only when they make a range, in an order the slider accepts.
        void SyncSlider()
        {
            if (Minimum >= Maximum)
                return;
            _syncing = true;
            if (Minimum >= _slider.Maximum)
            {
                _slider.Maximum = Maximum;
                _slider.Minimum = Minimum;
            }
            else
            {
                _slider.Minimum = Minimum;
                _slider.Maximum = Maximum;
            }
            _slider.Value = Math.Max(Minimum, Math.Min(Maximum, Value));
            _syncing = false;
        }
    }
}
