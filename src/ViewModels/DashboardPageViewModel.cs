/*
 * Copies the four dashboard counters from the user's settings, zero when missing, at construction
 * and whenever an UpdateDashboardMessage arrives; its command opens the expense form.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CYBERO.MobileMaui.Messages;
using CYBERO.MobileMaui.Resources.Translations;

namespace CYBERO.MobileMaui.ViewModels;

/// <summary>
/// The dashboard counters, reloaded whenever a sync fetched them.
/// </summary>
public partial class DashboardPageViewModel : BaseViewModel
{
    [ObservableProperty]
    int anticiposAprobar;
    [ObservableProperty]
    int rendicionesAprobar;
    [ObservableProperty]
    int anticiposRendir;
    [ObservableProperty]
    int rendicionesBorrador;

    public DashboardPageViewModel()
    {
        Title = AppTranslations.MenuInicio;
        LoadData();
        // The messenger holds this view model weakly, so registering does not keep it alive.
        // Dispatch runs LoadData on the UI thread whatever thread sent the message.
        WeakReferenceMessenger.Default.Register<UpdateDashboardMessage>(this, (r, m) => Application.Current.Dispatcher.Dispatch(LoadData));
    }

    public void LoadData()
    {
        var dashboard = App.UserSettingDetails?.Dashboard;
        AnticiposAprobar = dashboard?.AnticiposAprobar ?? 0;
        RendicionesAprobar = dashboard?.RendicionesAprobar ?? 0;
        AnticiposRendir = dashboard?.AnticiposRendir ?? 0;
        RendicionesBorrador = dashboard?.RendicionesBorrador ?? 0;
    }

    [RelayCommand]
    async Task NewExpense() => await Shell.Current.GoToAsync("ExpensePage");
}
