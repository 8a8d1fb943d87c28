/*
 * Shows a transient CommunityToolkit toast with the given text and duration, returning the task
 * from Toast.Show.
 */
using AlvoTia.Interfaces;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace AlvoTia.Services
{
    public class ToastAlertService : IToastAlertService
    {
        public Task ShowToast(string message, ToastDuration duration)
        {
            var toast = new Toast
            {
                Text = message,
                Duration = duration,
            };
            return toast.Show();
        }        
    }
}
