/*
 * Popup page built from its XAML layout; clicking its button awaits PopupAction.ClosePopup.
 */
using Microsoft.Maui.Controls;
using System;
using CYBERO.MobileMaui.Controls.Popups;

namespace CYBERO.MobileMaui.Views;

public partial class MagicScanHelpPopup : BasePopupPage
{
    public MagicScanHelpPopup()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Declared async void because the event handler signature must return void.
    /// </summary>
    private async void CallButton_Clicked(object sender, EventArgs e)
    {
        await PopupAction.ClosePopup();
    }
}
