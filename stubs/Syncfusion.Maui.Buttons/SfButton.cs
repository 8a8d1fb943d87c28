// Stand-in for Syncfusion.Maui.Buttons' SfButton (the real library is not served here). It is a
// Microsoft.Maui.Controls.Button, so Command/CommandParameter and Clicked run through the normal
// Button path; the extra properties are the ones the app's XAML and code set.
namespace Syncfusion.Maui.Buttons
{
    /// <summary>Where the icon sits next to the text.</summary>
    public enum Alignment
    {
        Start,
        Top,
    }

    public class SfButton : Button
    {
        public static readonly BindableProperty ShowIconProperty =
            BindableProperty.Create(nameof(ShowIcon), typeof(bool), typeof(SfButton), false);

        public static readonly BindableProperty ImageSizeProperty =
            BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(SfButton), 18d);

        public static readonly BindableProperty ImageAlignmentProperty =
            BindableProperty.Create(nameof(ImageAlignment), typeof(Alignment), typeof(SfButton), Alignment.Start);

        public static readonly BindableProperty StrokeProperty =
            BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(SfButton), null);

        /// <summary>Hides Button.CornerRadius (an int): this one is a Microsoft.Maui.CornerRadius.</summary>
        public static new readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(SfButton), default(CornerRadius));

        public bool ShowIcon
        {
            get => (bool)GetValue(ShowIconProperty);
            set => SetValue(ShowIconProperty, value);
        }

        public double ImageSize
        {
            get => (double)GetValue(ImageSizeProperty);
            set => SetValue(ImageSizeProperty, value);
        }

        public Alignment ImageAlignment
        {
            get => (Alignment)GetValue(ImageAlignmentProperty);
            set => SetValue(ImageAlignmentProperty, value);
        }

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public new CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
