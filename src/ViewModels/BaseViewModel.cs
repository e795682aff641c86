/*
 * Observable busy flag and title for the view models that derive from it.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace CYBERO.MobileMaui.ViewModels;

public partial class BaseViewModel : ObservableObject
{
    [ObservableProperty]
    bool isBusy;

    [ObservableProperty]
    string title;
}
