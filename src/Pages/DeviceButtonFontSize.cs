namespace AlvoTia.Pages;

/// <summary>
/// The device's named font sizes that the replenishment popups use for their titles and buttons.
/// </summary>
public static class DeviceButtonFontSize
{
    public static double Title3 => Device.GetNamedSize(NamedSize.Title, typeof(Label));

    public static double Body => Device.GetNamedSize(NamedSize.Body, typeof(Button));
}
