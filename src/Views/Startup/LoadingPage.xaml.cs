/*
 * Startup loading page whose only logic sets the injected view model as its binding context.
 */
using Microsoft.Extensions.DependencyInjection;
using CYBERO.MobileMaui.ViewModels.Startup;

namespace CYBERO.MobileMaui.Views.Startup;

public partial class LoadingPage : ContentPage
{
	public LoadingPage(LoadingPageViewModel viewModel)
    {
        InitializeComponent();
        this.BindingContext = viewModel;
    }
}
