/*
 * Code-behind for the receipt page: it binds the injected view model and passes the hardware back
 * button and arrival by navigation on to it.
 */
using System;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using CYBERO.MobileMaui.ViewModels;
using Microsoft.Maui.Converters;
using CYBERO.MobileMaui.Converters;
using CYBERO.MobileMaui.Utils;
using System.Timers;
using CYBERO.MobileMaui.Resources.Translations;
namespace CYBERO.MobileMaui.Views
{
    public partial class ReceiptPage : ContentPage
    {
        ReceiptPageViewModel VM;
        public ReceiptPage(ReceiptPageViewModel viewModel)
        {
            InitializeComponent();
            this.BindingContext = VM = viewModel;
        }
        protected override bool OnBackButtonPressed()
        {
            VM.Back();
            // Returning true marks the back press as handled, so VM.Back is the only response.
            return true;
        }

        protected override async void OnNavigatedTo(NavigatedToEventArgs args)
        {
            // Awaited first, so base navigation handling runs after Initialize.
            await VM.Initialize(ToolbarItems);
            base.OnNavigatedTo(args);
        }
    }
}
