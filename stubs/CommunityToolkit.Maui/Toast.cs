// Stand-in for CommunityToolkit.Maui's Toast and ToastDuration (the real library is not served
// here). Show() prints "TOAST <text>" and raises Toast.Shown, where a test can capture it.
namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration
    {
        Short,
        Long,
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    public class Toast
    {
        /// <summary>Raised with the text of every toast shown.</summary>
        public static event Action<string> Shown;

        public string Text { get; set; } = string.Empty;

        public ToastDuration Duration { get; set; } = ToastDuration.Short;

        /// <summary>Shows the toast; the task completes once it has been shown.</summary>
        public Task Show(CancellationToken token = default)
        {
            Console.Out.WriteLine("TOAST " + Text);
            Shown?.Invoke(Text);
            return Task.CompletedTask;
        }
    }
}
