/*
 * Builds the dashboard from XAML and binds the injected view model as its context.
 */
using CYBERO.MobileMaui.ViewModels;

namespace CYBERO.MobileMaui.Views;

public partial class DashboardPage : ContentPage
{
    public DashboardPage(DashboardPageViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
