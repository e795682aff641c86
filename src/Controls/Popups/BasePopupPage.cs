using Microsoft.Maui.Graphics;

namespace CYBERO.MobileMaui.Controls.Popups;

/// <summary>
/// A page shown over the current one; its content sits where the options place it.
/// </summary>
public class BasePopupPage : ContentPage
{
    public Color ForegroundColor { get; set; }
    public LayoutOptions HorizontalOptions { get; set; }
    public LayoutOptions VerticalOptions { get; set; }
}
