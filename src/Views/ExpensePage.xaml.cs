/*
 * Page code-behind that binds to its injected view model, reloads its data whenever the page
 * appears, and passes camera taps to it.
 */
using Microsoft.Maui.Controls.Xaml;
using CYBERO.MobileMaui.Resources.Translations;
using CYBERO.MobileMaui.ViewModels;

namespace CYBERO.MobileMaui.Views;

public partial class ExpensePage : ContentPage
{
    ExpensePageViewModel VM;

    public ExpensePage(ExpensePageViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = VM = viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // This runs on every appearance, so returning to the page reloads the data.
        VM.LoadData();
    }

    private async void Camera_Tapped(object sender, EventArgs e)
    {
        VM.ShowCamera();
    }
}
