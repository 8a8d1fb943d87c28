// Stand-in for Syncfusion.Maui.Core's SfBusyIndicator, SfTextInputLayout, LabelStyle and
// TextInputLayoutHintStyle (the real library is not served here): the members the app sets.
namespace Syncfusion.Maui.Core
{
    /// <summary>
    /// Only CircularMaterial exists in this stub, while Syncfusion's AnimationType also offers
    /// other spinner styles such as LinearMaterial.
    /// </summary>
    public enum AnimationType
    {
        CircularMaterial,
    }

    /// <summary>A busy spinner: nothing is drawn, IsRunning tells whether it spins.</summary>
    public class SfBusyIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty =
            BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(SfBusyIndicator), false);

        public static readonly BindableProperty IndicatorColorProperty =
            BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(SfBusyIndicator), null);

        public static readonly BindableProperty AnimationTypeProperty =
            BindableProperty.Create(nameof(AnimationType), typeof(AnimationType), typeof(SfBusyIndicator), AnimationType.CircularMaterial);

        public bool IsRunning
        {
            get => (bool)GetValue(IsRunningProperty);
            set => SetValue(IsRunningProperty, value);
        }

        public Color IndicatorColor
        {
            get => (Color)GetValue(IndicatorColorProperty);
            set => SetValue(IndicatorColorProperty, value);
        }

        public AnimationType AnimationType
        {
            get => (AnimationType)GetValue(AnimationTypeProperty);
            set => SetValue(AnimationTypeProperty, value);
        }
    }

    /// <summary>
    /// Only Filled exists here; Syncfusion's ContainerType also has Outlined and None.
    /// </summary>
    public enum ContainerType
    {
        Filled,
    }

    /// <summary>Text style of a hint label.</summary>
    public class LabelStyle : BindableObject
    {
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(LabelStyle), null);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(LabelStyle), 14d);

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(LabelStyle), null);

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        [System.ComponentModel.TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }
    }

    /// <summary>Style of a watermark (hint) text.</summary>
    public class TextInputLayoutHintStyle : BindableObject
    {
        public static readonly BindableProperty FontColorProperty =
            BindableProperty.Create(nameof(FontColor), typeof(Color), typeof(TextInputLayoutHintStyle), null);

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(TextInputLayoutHintStyle), null);

        public Color FontColor
        {
            get => (Color)GetValue(FontColorProperty);
            set => SetValue(FontColorProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }
    }

    /// <summary>A box around one input (its Content) with a hint; the Content is shown as is.</summary>
    public class SfTextInputLayout : ContentView
    {
        /// <summary>
        /// Hint, ContainerBackground, Stroke, FocusedStrokeThickness and HintLabelStyle are only
        /// stored in this stub and nothing draws them, whereas Syncfusion's layout renders a
        /// floating hint label and a container border from them.
        /// </summary>
        public static readonly BindableProperty HintProperty =
            BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout), string.Empty);

        public static readonly BindableProperty ContainerBackgroundProperty =
            BindableProperty.Create(nameof(ContainerBackground), typeof(Brush), typeof(SfTextInputLayout), null);

        public static readonly BindableProperty ContainerTypeProperty =
            BindableProperty.Create(nameof(ContainerType), typeof(ContainerType), typeof(SfTextInputLayout), ContainerType.Filled);

        public static readonly BindableProperty FocusedStrokeThicknessProperty =
            BindableProperty.Create(nameof(FocusedStrokeThickness), typeof(double), typeof(SfTextInputLayout), 2d);

        public static readonly BindableProperty StrokeProperty =
            BindableProperty.Create(nameof(Stroke), typeof(Color), typeof(SfTextInputLayout), null);

        public static readonly BindableProperty HintLabelStyleProperty =
            BindableProperty.Create(nameof(HintLabelStyle), typeof(LabelStyle), typeof(SfTextInputLayout), null);

        public string Hint
        {
            get => (string)GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }

        public Brush ContainerBackground
        {
            get => (Brush)GetValue(ContainerBackgroundProperty);
            set => SetValue(ContainerBackgroundProperty, value);
        }

        public ContainerType ContainerType
        {
            get => (ContainerType)GetValue(ContainerTypeProperty);
            set => SetValue(ContainerTypeProperty, value);
        }

        public double FocusedStrokeThickness
        {
            get => (double)GetValue(FocusedStrokeThicknessProperty);
            set => SetValue(FocusedStrokeThicknessProperty, value);
        }

        public Color Stroke
        {
            get => (Color)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public LabelStyle HintLabelStyle
        {
            get => (LabelStyle)GetValue(HintLabelStyleProperty);
            set => SetValue(HintLabelStyleProperty, value);
        }
    }
}
