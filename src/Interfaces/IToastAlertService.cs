/*
 * Contract for showing a short toast message for a chosen duration.
 */
using CommunityToolkit.Maui.Core;

namespace AlvoTia.Interfaces
{
    public interface IToastAlertService
    {
        Task ShowToast(string message, ToastDuration duration);
    }
}
