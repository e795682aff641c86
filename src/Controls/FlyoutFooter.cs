using CYBERO.MobileMaui.Resources.Translations;

namespace CYBERO.MobileMaui.Controls;

/// <summary>
/// Log out, bound to the shell's view model.
/// </summary>
public class FlyoutFooter : ContentView
{
    public FlyoutFooter()
    {
        var button = new Button { Text = AppTranslations.MenuCerrarSesion, Margin = new Thickness(25, 10) };
        button.SetBinding(Button.CommandProperty, "LogoutCommand");
        Content = button;
    }
}
