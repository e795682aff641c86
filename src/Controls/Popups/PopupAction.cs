/*
 * Pushes popup pages onto the shell's modal stack and pops them again.
 */
namespace CYBERO.MobileMaui.Controls.Popups;

public static class PopupAction
{
    public static async Task DisplayPopup(BasePopupPage popup)
    {
        await Shell.Current.Navigation.PushModalAsync(popup);
    }

    public static async Task ClosePopup()
    {
        // Leaves the stack alone when its top page is not a popup.
        if (Shell.Current.Navigation.ModalStack.LastOrDefault() is BasePopupPage)
            await Shell.Current.Navigation.PopModalAsync();
    }
}
