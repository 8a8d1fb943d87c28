// Stands in for what Android does to start the app: installs the device (dispatcher, Essentials,
// named font sizes), creates the [Application] class and the MainLauncher [Activity] from the app
// assembly, and gives MAUI elements stand-in handlers (there is no native view behind them).
using System.Reflection;
using Android.App;
using Android.Runtime;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Networking;

namespace Android;

public static class Launcher
{
    public static Phone Phone { get; private set; }
    public static MauiApplication Application { get; private set; }
    public static MauiAppCompatActivity Activity { get; internal set; }
    public static Microsoft.Maui.Controls.Window Window => Activity?.Window;
    public static Screen Screen { get; internal set; }

    /// <summary>Starts the app in this process as Android would, on a phone by <paramref name="manufacturer"/>
    /// ("Honeywell" selects the scanner pages), and returns the screen once the start has settled.
    /// The screen prints to <paramref name="output"/> (Console.Out if null); its Transcript holds the start's output.</summary>
    public static async Task<Screen> Start(Assembly app, string manufacturer = "Google", TextWriter output = null)
    {
        var screen = new Screen(output ?? Console.Out);
        await screen.Do(() => { Screen.ClosePopups(); Boot(app, manufacturer); return null; });
        return screen;
    }

    static void Boot(Assembly app, string manufacturer)
    {
        Android.Content.Context.AppAssembly = app;
        HttpWatch.Start();
        DispatcherProvider.SetCurrent(UiLoop.Main);
        Phone = new Phone(manufacturer, new Android.Content.Context().PackageName);
        Install(typeof(DeviceInfo), "SetCurrent"); Install(typeof(DeviceDisplay), "SetCurrent");
        Install(typeof(Battery), "SetDefault"); Install(typeof(Connectivity), "SetCurrent");
        Install(typeof(Share), "SetDefault"); Install(typeof(Vibration), "SetDefault");
        Install(typeof(FileSystem), "SetCurrent");
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, [(Func<bool>)(() => UiLoop.Main.IsUiThread), (Action<Action>)(a => UiLoop.Main.Dispatch(a))]);
        if (DependencyService.Get<IFontNamedSizeService>() == null) DependencyService.Register<IFontNamedSizeService, FontNamedSizes>();

        Type[] types;
        try { types = app.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        var appType = types.Single(t => t.IsDefined(typeof(ApplicationAttribute)) && typeof(MauiApplication).IsAssignableFrom(t));
        Application = (MauiApplication)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        Application.OnCreate();
        var activityType = types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        ((Activity)Activator.CreateInstance(activityType)).Create(null);
    }

    static void Install(Type essentials, string method) =>
        essentials.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [Phone]);
}

/// <summary>The services the stand-in handlers' MauiContext answers: the app's, plus the alert presenter
/// MAUI asks for under the key "Microsoft.Maui.Controls.DisplayAlert".</summary>
public sealed class StubServices(IServiceProvider inner) : IServiceProvider, IKeyedServiceProvider
{
    const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";
    static readonly Func<Page, AlertArguments, Task<bool>> Alert = (page, args) => Task.FromResult(Launcher.Screen?.Alert(args) ?? args.Accept != null);
    public object GetService(Type t) => inner.GetService(t);
    public object GetKeyedService(Type t, object key) =>
        AlertKey.Equals(key) && t == typeof(Func<Page, AlertArguments, Task<bool>>) ? Alert : (inner as IKeyedServiceProvider)?.GetKeyedService(t, key);
    public object GetRequiredKeyedService(Type t, object key) =>
        GetKeyedService(t, key) ?? throw new InvalidOperationException($"No service {t} under key {key}");
}

/// <summary>Handlers with a plain object as platform view. View handlers answer Focus/Unfocus requests.</summary>
public static class StubHandlers
{
    sealed class WindowStub() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowStub>())
    {
        protected override object CreatePlatformElement() => new();
    }
    sealed class ViewStub() : ViewHandler<IView, object>(new PropertyMapper<IView, ViewStub>(), Commands)
    {
        protected override object CreatePlatformView() => new();
    }
    static readonly CommandMapper<IView, ViewStub> Commands = new()
    {
        [nameof(IView.Focus)] = (h, v, arg) => { Focus(v as VisualElement); if (arg is FocusRequest r) r.IsFocused = true; },
        [nameof(IView.Unfocus)] = (h, v, arg) => v.IsFocused = false,
    };

    public static VisualElement Focused { get; private set; }
    public static void Focus(VisualElement v)
    {
        if (Focused != null && Focused != v && Focused.IsFocused) ((IView)Focused).IsFocused = false;
        Focused = v;
        ((IView)v).IsFocused = true;
    }

    public static void Attach(Element e, IMauiContext context)
    {
        IElementHandler h = e is IWindow ? new WindowStub() : new ViewStub();
        h.SetMauiContext(context);
        h.SetVirtualView((IElement)e);
    }

    /// <summary>Gives every visual element under <paramref name="root"/> that has none a handler; true if any was given.</summary>
    public static bool AttachTree(Element root, IMauiContext context)
    {
        bool changed = false;
        if (root is VisualElement { Handler: null }) { Attach(root, context); changed = true; }
        foreach (var child in ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>().ToList())
            changed |= AttachTree(child, context);
        return changed;
    }
}
