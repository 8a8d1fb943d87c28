// Stand-in for Honeywell.AIDC.CrossPlatform's BarcodeReader and BarcodeDataArgs (the real library
// is not served here). The scanner device is simulated: BarcodeReader.Trigger(data) plays a pull of
// the trigger, raising BarcodeDataReady on every opened reader. Nothing in the app calls Trigger;
// the text screen (stubs/Android) does.
namespace Honeywell.AIDC.CrossPlatform
{
    public class BarcodeDataArgs : EventArgs
    {
        public BarcodeDataArgs(string data)
        {
            Data = data;
        }

        /// <summary>The decoded barcode text.</summary>
        public string Data { get; }
    }

    public class BarcodeReader
    {
        static readonly List<BarcodeReader> opened = new();

        public event EventHandler<BarcodeDataArgs> BarcodeDataReady;

        public bool IsReaderOpened { get; private set; }

        public Task OpenAsync()
        {
            lock (opened)
            {
                if (!IsReaderOpened)
                    opened.Add(this);
                IsReaderOpened = true;
            }
            return Task.CompletedTask;
        }

        public Task CloseAsync()
        {
            lock (opened)
            {
                opened.Remove(this);
                IsReaderOpened = false;
            }
            return Task.CompletedTask;
        }

        /// <summary>Closes every opened reader: a new start of the app in the same process (the
        /// tests) begins with none, as a new start on the device does.</summary>
        public static void CloseAll()
        {
            lock (opened)
            {
                foreach (var reader in opened)
                    reader.IsReaderOpened = false;
                opened.Clear();
            }
        }

        /// <summary>The simulated trigger: raises BarcodeDataReady with <paramref name="data"/> on
        /// every opened reader, on the calling thread, and completes once the handlers returned
        /// (an async void handler has then run up to its first await). The result is the number
        /// of opened readers that got the scan (0: no reader is open, the scan is lost).</summary>
        public static Task<int> Trigger(string data)
        {
            BarcodeReader[] readers;
            lock (opened)
                readers = opened.ToArray();
            foreach (var reader in readers)
                reader.BarcodeDataReady?.Invoke(reader, new BarcodeDataArgs(data));
            return Task.FromResult(readers.Length);
        }
    }
}
