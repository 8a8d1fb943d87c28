// Stand-in for Syncfusion.Maui.Popup's SfPopup, PopupStyle and PopupAnimationMode (the real
// library is not served here). While IsOpen is true the popup is visible and its Content is a
// VerticalStackLayout built from its templates: header, body, footer (default footer: an accept
// and a decline button that run AcceptCommand / DeclineCommand and then close the popup).
using System.Windows.Input;

namespace Syncfusion.Maui.Popup
{
    /// <summary>
    /// This stub defines only Zoom, whereas Syncfusion's PopupAnimationMode also has Fade, four
    /// slide modes and None.
    /// </summary>
    public enum PopupAnimationMode
    {
        Zoom,
    }

    /// <summary>Colours, fonts and icons of a popup; only the default footer buttons use some of them here.</summary>
    public class PopupStyle : BindableObject
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PopupStyle), default(CornerRadius));
        public static readonly BindableProperty PopupBackgroundProperty =
            BindableProperty.Create(nameof(PopupBackground), typeof(Brush), typeof(PopupStyle), null);
        public static readonly BindableProperty HeaderBackgroundProperty =
            BindableProperty.Create(nameof(HeaderBackground), typeof(Brush), typeof(PopupStyle), null);
        public static readonly BindableProperty FooterBackgroundProperty =
            BindableProperty.Create(nameof(FooterBackground), typeof(Brush), typeof(PopupStyle), null);
        public static readonly BindableProperty FooterFontSizeProperty =
            BindableProperty.Create(nameof(FooterFontSize), typeof(double), typeof(PopupStyle), 14d);
        public static readonly BindableProperty CloseButtonIconProperty =
            BindableProperty.Create(nameof(CloseButtonIcon), typeof(ImageSource), typeof(PopupStyle), null);
        public static readonly BindableProperty AcceptButtonBackgroundProperty =
            BindableProperty.Create(nameof(AcceptButtonBackground), typeof(Brush), typeof(PopupStyle), null);
        public static readonly BindableProperty AcceptButtonTextColorProperty =
            BindableProperty.Create(nameof(AcceptButtonTextColor), typeof(Color), typeof(PopupStyle), null);
        public static readonly BindableProperty DeclineButtonTextColorProperty =
            BindableProperty.Create(nameof(DeclineButtonTextColor), typeof(Color), typeof(PopupStyle), null);

        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Brush PopupBackground { get => (Brush)GetValue(PopupBackgroundProperty); set => SetValue(PopupBackgroundProperty, value); }
        public Brush HeaderBackground { get => (Brush)GetValue(HeaderBackgroundProperty); set => SetValue(HeaderBackgroundProperty, value); }
        public Brush FooterBackground { get => (Brush)GetValue(FooterBackgroundProperty); set => SetValue(FooterBackgroundProperty, value); }
        public double FooterFontSize { get => (double)GetValue(FooterFontSizeProperty); set => SetValue(FooterFontSizeProperty, value); }
        public ImageSource CloseButtonIcon { get => (ImageSource)GetValue(CloseButtonIconProperty); set => SetValue(CloseButtonIconProperty, value); }
        public Brush AcceptButtonBackground { get => (Brush)GetValue(AcceptButtonBackgroundProperty); set => SetValue(AcceptButtonBackgroundProperty, value); }
        public Color AcceptButtonTextColor { get => (Color)GetValue(AcceptButtonTextColorProperty); set => SetValue(AcceptButtonTextColorProperty, value); }
        public Color DeclineButtonTextColor { get => (Color)GetValue(DeclineButtonTextColorProperty); set => SetValue(DeclineButtonTextColorProperty, value); }
    }

    public class SfPopup : ContentView
    {
        /// <summary>Two-way by default, so closing from the popup's own buttons reaches the bound flag.</summary>
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopup), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfPopup)b).OnIsOpenChanged((bool)n));
        public static readonly BindableProperty HeaderTemplateProperty =
            BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(SfPopup), null, propertyChanged: TemplateChanged);
        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(SfPopup), null, propertyChanged: TemplateChanged);
        public static readonly BindableProperty FooterTemplateProperty =
            BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(SfPopup), null, propertyChanged: TemplateChanged);
        public static readonly BindableProperty HeaderTitleProperty =
            BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(SfPopup), null);
        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(SfPopup), null);
        public static readonly BindableProperty ShowHeaderProperty =
            BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(SfPopup), true);
        public static readonly BindableProperty ShowFooterProperty =
            BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(SfPopup), false);
        public static readonly BindableProperty ShowCloseButtonProperty =
            BindableProperty.Create(nameof(ShowCloseButton), typeof(bool), typeof(SfPopup), false);
        public static readonly BindableProperty AcceptButtonTextProperty =
            BindableProperty.Create(nameof(AcceptButtonText), typeof(string), typeof(SfPopup), "ACCEPT");
        public static readonly BindableProperty DeclineButtonTextProperty =
            BindableProperty.Create(nameof(DeclineButtonText), typeof(string), typeof(SfPopup), "DECLINE");
        public static readonly BindableProperty AcceptCommandProperty =
            BindableProperty.Create(nameof(AcceptCommand), typeof(ICommand), typeof(SfPopup), null);
        public static readonly BindableProperty DeclineCommandProperty =
            BindableProperty.Create(nameof(DeclineCommand), typeof(ICommand), typeof(SfPopup), null);
        /// <summary>
        /// Nothing in this stub reads AnimationMode, so opening shows no animation, unlike
        /// Syncfusion's popup.
        /// </summary>
        public static readonly BindableProperty AnimationModeProperty =
            BindableProperty.Create(nameof(AnimationMode), typeof(PopupAnimationMode), typeof(SfPopup), PopupAnimationMode.Zoom);
        public static readonly BindableProperty PopupStyleProperty =
            BindableProperty.Create(nameof(PopupStyle), typeof(PopupStyle), typeof(SfPopup), null);

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public string HeaderTitle { get => (string)GetValue(HeaderTitleProperty); set => SetValue(HeaderTitleProperty, value); }
        public string Message { get => (string)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }
        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }
        public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }
        public string AcceptButtonText { get => (string)GetValue(AcceptButtonTextProperty); set => SetValue(AcceptButtonTextProperty, value); }
        public string DeclineButtonText { get => (string)GetValue(DeclineButtonTextProperty); set => SetValue(DeclineButtonTextProperty, value); }
        public ICommand AcceptCommand { get => (ICommand)GetValue(AcceptCommandProperty); set => SetValue(AcceptCommandProperty, value); }
        public ICommand DeclineCommand { get => (ICommand)GetValue(DeclineCommandProperty); set => SetValue(DeclineCommandProperty, value); }
        public PopupAnimationMode AnimationMode { get => (PopupAnimationMode)GetValue(AnimationModeProperty); set => SetValue(AnimationModeProperty, value); }
        public PopupStyle PopupStyle { get => (PopupStyle)GetValue(PopupStyleProperty); set => SetValue(PopupStyleProperty, value); }

        public SfPopup()
        {
            IsVisible = false;
        }

        /// <summary>What the default accept button does: runs AcceptCommand (awaiting it when it
        /// has an ExecuteAsync(object) method, as CommunityToolkit.Mvvm's async commands do) and
        /// closes the popup.</summary>
        public Task AcceptAsync() => RunAndClose(AcceptCommand);

        /// <summary>What the default decline button does: runs DeclineCommand and closes the popup.</summary>
        public Task DeclineAsync() => RunAndClose(DeclineCommand);

        async Task RunAndClose(ICommand command)
        {
            Task running = null;
            if (command != null && command.CanExecute(null))
            {
                var executeAsync = command.GetType().GetMethod("ExecuteAsync", new[] { typeof(object) });
                if (executeAsync != null && typeof(Task).IsAssignableFrom(executeAsync.ReturnType))
                    running = (Task)executeAsync.Invoke(command, new object[] { null });
                else
                    command.Execute(null);
            }
            Close();
            if (running != null)
                await running;
        }

        void Close()
        {
            // Through the controller so that a one-way binding of IsOpen stays in place (a plain
            // SetValue would remove it); a two-way binding still passes the value back.
            if (IsOpen)
                ((IElementController)this).SetValueFromRenderer(IsOpenProperty, false);
        }

        void OnIsOpenChanged(bool open)
        {
            if (IsVisible != open)
                ((IElementController)this).SetValueFromRenderer(IsVisibleProperty, open);
            // This stub builds the popup in place as this view's own Content, whereas Syncfusion's
            // SfPopup shows its templates in an overlay above the page.
            Content = open ? Build() : null;
        }

        static void TemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var popup = (SfPopup)bindable;
            if (popup.IsOpen)
                popup.Content = popup.Build();
        }

        View Build()
        {
            var stack = new VerticalStackLayout();

            var header = FromTemplate(HeaderTemplate);
            if (header == null && ShowHeader && !string.IsNullOrEmpty(HeaderTitle))
                header = new Label { Text = HeaderTitle, StyleId = "HeaderTitle" };
            if (ShowHeader && ShowCloseButton)
            {
                var close = new Button { Text = "X", StyleId = "CloseButton", ImageSource = PopupStyle?.CloseButtonIcon };
                close.Clicked += (s, e) => Close();
                stack.Children.Add(close);
            }
            if (header != null)
                stack.Children.Add(header);

            var body = FromTemplate(ContentTemplate);
            if (body == null && !string.IsNullOrEmpty(Message))
                body = new Label { Text = Message, StyleId = "Message" };
            if (body != null)
                stack.Children.Add(body);

            var footer = FromTemplate(FooterTemplate);
            if (footer == null && ShowFooter)
            {
                var accept = new Button { Text = AcceptButtonText, StyleId = "AcceptButton" };
                var decline = new Button { Text = DeclineButtonText, StyleId = "DeclineButton" };
                if (PopupStyle is { } style)
                {
                    if (style.AcceptButtonBackground != null) accept.Background = style.AcceptButtonBackground;
                    if (style.AcceptButtonTextColor != null) accept.TextColor = style.AcceptButtonTextColor;
                    if (style.DeclineButtonTextColor != null) decline.TextColor = style.DeclineButtonTextColor;
                }
                accept.Clicked += async (s, e) => await AcceptAsync();
                decline.Clicked += async (s, e) => await DeclineAsync();
                footer = new HorizontalStackLayout { accept, decline };
            }
            if (footer != null)
                stack.Children.Add(footer);

            return stack;
        }

        View FromTemplate(DataTemplate template)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(BindingContext, this);
            // An empty <DataTemplate/> in XAML has no content to create.
            if (template?.LoadTemplate == null)
                return null;
            return template.CreateContent() as View;
        }
    }
}
