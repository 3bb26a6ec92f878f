// Stand-in for Syncfusion.Core.XForms (SfTextInputLayout, SfBorder, SfGradientView and its brush): plain
// Xamarin.Forms views with the members the app sets, so a renderer that knows Xamarin.Forms shows them.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType { Filled, Outlined, None }

    public enum ViewPosition { Inside, Outside }

    /// <summary>Shows LeadingView, InputView and TrailingView side by side as its content.</summary>
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HasErrorProperty =
            BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false);

        readonly StackLayout _row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        View _inputView, _leadingView, _trailingView;

        public SfTextInputLayout()
        {
            Content = _row;
        }

        /// <summary>
        /// HasError, like the container, colour, padding and hint settings below, is only stored
        /// here. The Syncfusion layout uses them to show its error state in ErrorColor and to draw
        /// the chosen container around the input.
        /// </summary>
        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
        public View InputView { get => _inputView; set { _inputView = value; Arrange(); } }
        public View LeadingView { get => _leadingView; set { _leadingView = value; Arrange(); } }
        public View TrailingView { get => _trailingView; set { _trailingView = value; Arrange(); } }
        public ViewPosition LeadingViewPosition { get; set; }
        public ContainerType ContainerType { get; set; }
        public Color ContainerBackgroundColor { get; set; }
        public Color FocusedColor { get; set; }
        public Color UnfocusedColor { get; set; }
        public Color ErrorColor { get; set; }
        public Thickness InputViewPadding { get; set; }
        public double OutlineCornerRadius { get; set; }
        public int CharMaxLength { get; set; }
        public bool ShowHint { get; set; } = true;

        void Arrange()
        {
            _row.Children.Clear();
            foreach (var view in new[] { _leadingView, _inputView, _trailingView })
            {
                if (view != null)
                    _row.Children.Add(view);
            }
        }
    }
}

namespace Syncfusion.XForms.Border
{
    public class SfBorder : Frame
    {
        public new double CornerRadius { get => base.CornerRadius; set => base.CornerRadius = (float)value; }
        /// <summary>
        /// BorderWidth is stored but never drawn, whereas the Syncfusion border paints an outline
        /// of this width.
        /// </summary>
        public double BorderWidth { get; set; }
    }
}

namespace Syncfusion.XForms.Graphics
{
    public class SfGradientStop
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public class SfLinearGradientBrush
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public ObservableCollection<SfGradientStop> GradientStops { get; } = new ObservableCollection<SfGradientStop>();
    }

    /// <summary>A box painted with the brush.</summary>
    public class SfGradientView : BoxView
    {
        public SfLinearGradientBrush BackgroundBrush { get; set; }
    }
}
