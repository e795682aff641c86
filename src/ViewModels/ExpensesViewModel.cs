/*
 * Lists the signed-in user's expenses that are not deleted and whose IdRendicion is not above
 * zero, newest first and grouped by month. An UpdateExpensesListMessage reloads them, and pull to
 * refresh runs the full sync, then the external fetch. A long press starts multi-selection, taps
 * toggle cards until none remain, and Delete removes the selected ones through the expense service
 * before reloading.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CYBERO.MobileMaui.Data;
using CYBERO.MobileMaui.Helpers;
using CYBERO.MobileMaui.Messages;
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.Services;

namespace CYBERO.MobileMaui.ViewModels;

/// <summary>
/// The user's expenses not tied to a report, newest first, grouped by month.
/// </summary>
public partial class ExpensesViewModel : BaseViewModel
{
    private readonly DatabaseContext _context;
    private readonly ISyncHelper _syncHelper;
    private readonly ISyncExternalExpensesTaskHelper _syncExternalHelper;
    private readonly IExpenseService _expenseService;

    [ObservableProperty]
    ObservableCollection<ExpenseGroup> expenses = new();

    [ObservableProperty]
    ObservableCollection<object> selectedExpenses = new();

    [ObservableProperty]
    SelectionMode selectionMode = SelectionMode.None;

    [ObservableProperty]
    bool isRefreshing;

    public bool ShowMagicScanButton => App.UserSettingDetails?.ShowMagicScan ?? false;

    public ExpensesViewModel(DatabaseContext context, ISyncHelper syncHelper, ISyncExternalExpensesTaskHelper syncExternalHelper, IExpenseService expenseService)
    {
        _context = context;
        _syncHelper = syncHelper;
        _syncExternalHelper = syncExternalHelper;
        _expenseService = expenseService;
        WeakReferenceMessenger.Default.Register<UpdateExpensesListMessage>(this, (r, m) => Application.Current.Dispatcher.Dispatch(async () => await LoadData()));
        // Started without awaiting, since a constructor cannot await; an exception from it goes
        // unobserved.
        _ = LoadData();
    }

    public async Task LoadData()
    {
        // With no settings the id is 0, matching only rows stored with IdUsuario 0.
        var idUsuario = App.UserSettingDetails?.IdUsuario ?? 0;
        var items = await _context.GetItemsAsync<Expense>(x => x.IdUsuario == idUsuario && x.IdRendicion <= 0 && !x.Deleted);
        // Grouping after sorting keeps both months and cards newest first. The key is the month
        // name and year in the current culture, so the same month in different years stays apart.
        Expenses = new ObservableCollection<ExpenseGroup>(items.OrderByDescending(x => x.Fecha)
            .GroupBy(x => x.Fecha.ToString("MMMM yyyy"))
            .Select(g => new ExpenseGroup(g.Key, g.ToList())));
    }

    /// <summary>
    /// Pull to refresh (the pull sets IsRefreshing): the sync, then the external expenses; each
    /// reloads the list when done.
    /// </summary>
    [RelayCommand]
    async Task Refresh()
    {
        await _syncHelper.Sync();
        await _syncExternalHelper.GetExternal();
        // An exception from either call skips this line and leaves the spinner on.
        IsRefreshing = false;
    }

    [RelayCommand]
    async Task Scan() => await Shell.Current.GoToAsync("CameraPage?IsMagicScan=true");

    [RelayCommand]
    void LongPress(Expense expense)
    {
        // The first long press enters multi-select; pressing a selected card again does not add it
        // twice.
        SelectionMode = SelectionMode.Multiple;
        if (!SelectedExpenses.Contains(expense))
            SelectedExpenses.Add(expense);
    }

    /// <summary>
    /// While selecting, a tap toggles the card; otherwise it opens the expense.
    /// </summary>
    [RelayCommand]
    async Task Pressed(Expense expense)
    {
        if (SelectionMode == SelectionMode.Multiple)
        {
            if (!SelectedExpenses.Remove(expense))
                SelectedExpenses.Add(expense);
            if (SelectedExpenses.Count == 0)
                SelectionMode = SelectionMode.None;
            return;
        }
        await Shell.Current.GoToAsync("ExpensePage", new Dictionary<string, object> { { "Expense", expense } });
    }

    /// <summary>
    /// Deletes the selected expenses on the server and here.
    /// </summary>
    [RelayCommand]
    async Task Delete()
    {
        try
        {
            // The loop runs over a copy of the selection. The first failure stops it and leaves
            // the rest undeleted, yet the selection still clears and the list reloads.
            foreach (var expense in SelectedExpenses.OfType<Expense>().ToList())
                await _expenseService.DeleteExpense(expense);
        }
        catch (Exception ex)
        {
            App.ShowToast(ex.Message);
        }
        SelectedExpenses.Clear();
        SelectionMode = SelectionMode.None;
        await LoadData();
    }
}
