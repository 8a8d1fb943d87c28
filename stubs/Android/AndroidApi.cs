// Stands in for the Android API (Mono.Android) types the app names, and for MAUI's Android start
// classes MauiApplication and MauiAppCompatActivity (Microsoft.Maui, Android build only).
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Controls.Internals;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.OS
{
    public sealed class Bundle { }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64,
        Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048,
        LayoutDirection = 8192, FontScale = 1073741824, Density = 4096,
    }
    [Flags] public enum PackageInfoFlags { None = 0 }
    public sealed class PackageInfo { public string PackageName { get; init; } public string VersionName { get; init; } public long LongVersionCode { get; init; } }
    public sealed class PackageManager
    {
        readonly Context context;
        internal PackageManager(Context c) => context = c;
        /// <summary>
        /// Only the app's own package name is found, and its version code is always 1; any other
        /// name throws InvalidOperationException, whereas Android's PackageManager throws
        /// PackageManager.NameNotFoundException.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            packageName == context.PackageName ? new PackageInfo { PackageName = packageName, VersionName = context.VersionName, LongVersionCode = 1 }
            : throw new InvalidOperationException("NameNotFoundException: " + packageName);
    }
}

namespace Android.Content
{
    /// <summary>The app's context: package name and version come from the app assembly (its project's Version).</summary>
    public class Context
    {
        internal static Assembly AppAssembly = Assembly.GetEntryAssembly();
        /// <summary>
        /// The package name is made from the entry assembly's name, unlike Android, which takes it
        /// from the app's manifest.
        /// </summary>
        public string PackageName => "com.companyname." + AppAssembly?.GetName().Name?.ToLowerInvariant();
        internal string VersionName => AppAssembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
                                       ?? AppAssembly?.GetName().Version?.ToString(2) ?? "1.0";
        public PackageManager PackageManager => new(this);
        public Context ApplicationContext => Android.App.Application.Context;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool UsesCleartextTraffic { get; set; }
    }

    public class Application : Context
    {
        static Context current;
        public static Context Context { get => current ??= new Context(); internal set => current = value; }
        public Application() { }
        /// <summary>
        /// The JNI handle and ownership are ignored here, while on Android they tie the object to
        /// its Java peer.
        /// </summary>
        public Application(IntPtr handle, JniHandleOwnership ownership) { }
        public virtual void OnCreate() => Context = this;
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        internal void Create(Bundle b) => OnCreate(b);
    }
}

namespace Microsoft.Maui
{
    /// <summary>Stands in for MAUI's Android MauiApplication: builds the MauiApp and keeps its services.</summary>
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership) { }
        public static MauiApplication Current { get; private set; }
        public IServiceProvider Services { get; protected set; }
        public IApplication Application { get; protected set; }
        protected abstract MauiApp CreateMauiApp();
        public override void OnCreate()
        {
            base.OnCreate();
            Current = this;
            IPlatformApplication.Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
        }
    }

    /// <summary>Stands in for MAUI's Android MauiAppCompatActivity: creates the app's window and gives it a handler.</summary>
    public class MauiAppCompatActivity : Android.App.Activity
    {
        public Microsoft.Maui.Controls.Window Window { get; private set; }
        internal IMauiContext MauiContext { get; private set; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var app = MauiApplication.Current ?? throw new InvalidOperationException("The [Application] class was not created.");
            var context = MauiContext = new MauiContext(new Android.StubServices(app.Services));
            Window = (Microsoft.Maui.Controls.Window)app.Application.CreateWindow(new ActivationState(context));
            Android.StubHandlers.Attach(Window, context);
            ((IWindow)Window).Created();
            ((IWindow)Window).Activated();
            Android.Launcher.Activity = this;
        }
    }
}
