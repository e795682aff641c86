namespace CYBERO.MobileMaui.Controls;

/// <summary>
/// The signed-in user's avatar, name and e-mail at the top of the flyout.
/// </summary>
public class FlyoutHeaderControl : ContentView
{
    public FlyoutHeaderControl()
    {
        var user = App.UserSettingDetails;
        Padding = new Thickness(25, 30, 25, 10);
        Content = new VerticalStackLayout
        {
            Spacing = 5,
            Children =
            {
                new Image { Source = user.Avatar(100), HeightRequest = 60, WidthRequest = 60, HorizontalOptions = LayoutOptions.Start },
                new Label { Text = user.Nombre + " " + user.Apellido, FontAttributes = FontAttributes.Bold, FontSize = 16 },
                new Label { Text = user.Email },
            }
        };
    }
}
