// Stands in for the Android device under MAUI: its main (UI) thread looper, the MAUI dispatcher on it,
// and the Essentials devices (device info, display, battery, network, share sheet, vibrator, storage).
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Networking;

namespace Android;

/// <summary>The UI thread: one loop running posted work in order; also the app's SynchronizationContext and IDispatcher.</summary>
public sealed class UiLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    public static readonly UiLoop Main = new();
    readonly BlockingCollection<(SendOrPostCallback d, object s, bool counted)> queue = new();
    readonly Thread thread;
    int pending, asyncOps;
    long lastActivity = Stopwatch.GetTimestamp();
    /// <summary>Receives exceptions thrown by posted work (async void handlers included).</summary>
    public static Action<Exception> Unhandled = e => Console.Error.WriteLine("UNHANDLED " + e);

    UiLoop()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var (d, s, counted) in queue.GetConsumingEnumerable())
        {
            try { d(s); }
            catch (Exception e) { Unhandled(e); }
            finally { if (counted) { Touch(); Interlocked.Decrement(ref pending); } }
        }
    }

    void Touch() => Interlocked.Exchange(ref lastActivity, Stopwatch.GetTimestamp());
    public bool IsUiThread => Thread.CurrentThread == thread;
    /// <summary>Work queued or running on the UI thread, and async void methods started there that have not finished.</summary>
    public int Pending => Volatile.Read(ref pending);
    public int AsyncOps => Volatile.Read(ref asyncOps);
    public TimeSpan SinceActivity => Stopwatch.GetElapsedTime(Interlocked.Read(ref lastActivity));

    public override void Post(SendOrPostCallback d, object state)
    {
        Interlocked.Increment(ref pending);
        Touch();
        queue.Add((d, state, true));
    }
    public override void Send(SendOrPostCallback d, object state)
    {
        if (IsUiThread) { d(state); return; }
        InvokeAsync(() => d(state)).GetAwaiter().GetResult();
    }
    public override SynchronizationContext CreateCopy() => this;
    public override void OperationStarted() => Interlocked.Increment(ref asyncOps);
    public override void OperationCompleted() => Interlocked.Decrement(ref asyncOps);

    public Task<T> InvokeAsync<T>(Func<T> f)
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(_ => { try { tcs.SetResult(f()); } catch (Exception e) { tcs.SetException(e); } }, null);
        return tcs.Task;
    }
    public Task InvokeAsync(Action a) => InvokeAsync(() => { a(); return true; });

    // IDispatcher / IDispatcherProvider
    public bool IsDispatchRequired => !IsUiThread;
    public bool Dispatch(Action action) { Post(_ => action(), null); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        bool counted = delay <= TimeSpan.FromSeconds(5);   // a short delayed dispatch counts as pending work
        if (counted) Interlocked.Increment(ref pending);
        Timer t = null;
        t = new Timer(_ => { t.Dispose(); Post(_ => { if (counted) Interlocked.Decrement(ref pending); action(); }, null); }, null, delay, Timeout.InfiniteTimeSpan);
        return true;
    }
    public IDispatcherTimer CreateTimer() => new LoopTimer(this);
    public IDispatcher GetForCurrentThread() => this;

    sealed class LoopTimer(UiLoop loop) : IDispatcherTimer
    {
        Timer timer;
        public TimeSpan Interval { get; set; } = TimeSpan.FromMilliseconds(100);
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;
        public void Start()
        {
            Stop();
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            // ticks do not count as activity: a repeating timer would otherwise keep the screen busy forever
            timer = new Timer(_ => loop.queue.Add((_ => { if (!IsRepeating) Stop(); Tick?.Invoke(this, EventArgs.Empty); }, null, false)), null, Interval, period);
        }
        public void Stop() { timer?.Dispose(); timer = null; }
    }
}

/// <summary>Counts HTTP requests in flight (HttpClient's diagnostic events), so the screen waits for them.</summary>
sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    public static int InFlight;
    static int started;
    public static void Start() { if (Interlocked.Exchange(ref started, 1) == 0) DiagnosticListener.AllListeners.Subscribe(new HttpWatch()); }
    public void OnNext(DiagnosticListener l) { if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this); }
    public void OnNext(KeyValuePair<string, object> e)
    {
        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref InFlight);
        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref InFlight);
    }
    public void OnCompleted() { }
    public void OnError(Exception error) { }
}

/// <summary>Named font sizes as Android reports them (XAML FontSize="Body", Device.GetNamedSize).</summary>
public sealed class FontNamedSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
        NamedSize.Body => 16, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12,
        _ => 14,
    };
}

/// <summary>The phone: one object answering the Essentials device interfaces.</summary>
public sealed class Phone(string manufacturer, string packageName) : IDeviceInfo, IDeviceDisplay, IBattery, IConnectivity, IShare, IVibration, IFileSystem
{
    public string Manufacturer { get; set; } = manufacturer;
    /// <summary>
    /// Model is chosen from the manufacturer, CT40 for any name containing Honeywell and Pixel 7
    /// otherwise; on a device Essentials reports the real model and Android version, not these
    /// fixed values.
    /// </summary>
    public string Model => Manufacturer.Contains("Honeywell") ? "CT40" : "Pixel 7";
    public string Name => Model;
    public string VersionString => "13";
    public Version Version => new(13, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;

    public bool KeepScreenOn { get; set; }
    /// <summary>
    /// Display and battery readings are fixed values, and their change events are never raised
    /// here, unlike Essentials on a device, which reports live state.
    /// </summary>
    public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

    public double ChargeLevel => 0.8;
    public BatteryState State => BatteryState.Discharging;
    public BatteryPowerSource PowerSource => BatteryPowerSource.Battery;
    public EnergySaverStatus EnergySaverStatus => EnergySaverStatus.Off;
    public event EventHandler<BatteryInfoChangedEventArgs> BatteryInfoChanged;
    public event EventHandler<EnergySaverStatusChangedEventArgs> EnergySaverStatusChanged;

    public NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => NetworkAccess == NetworkAccess.Internet ? [ConnectionProfile.WiFi] : [];
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    /// <summary>Where the share sheet and other device output go (the screen sets it).</summary>
    public static Action<string> Print = Console.WriteLine;
    /// <summary>
    /// Sharing prints the text or URI instead of opening Android's share sheet, and the task
    /// completes at once.
    /// </summary>
    public Task RequestAsync(ShareTextRequest r) { Print("SHARE " + (r.Text ?? r.Uri)); return Task.CompletedTask; }
    public Task RequestAsync(ShareFileRequest r) { Print("SHARE " + r.File?.FullPath); return Task.CompletedTask; }
    public Task RequestAsync(ShareMultipleFilesRequest r) { foreach (var f in r.Files) Print("SHARE " + f.FullPath); return Task.CompletedTask; }

    public bool IsSupported => true;
    /// <summary>
    /// Vibration does nothing here; on a device Essentials runs the vibrator.
    /// </summary>
    public void Vibrate() { }
    public void Vibrate(TimeSpan duration) { }
    public void Cancel() { }

    /// <summary>
    /// The app data and cache folders are created under the local application-data folder and the
    /// package name, not in Android's per-app storage.
    /// </summary>
    string Dir(string name) => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), packageName, name)).FullName;
    public string AppDataDirectory => Dir("files");
    public string CacheDirectory => Dir("cache");
    /// <summary>
    /// Package files are read from the program's base directory, whereas on Android they come from
    /// the app package's assets.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}
