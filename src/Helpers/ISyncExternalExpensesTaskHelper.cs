/*
 * Contract for fetching external expenses, forcing a sync, and merging a downloaded list.
 */
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Helpers;

public interface ISyncExternalExpensesTaskHelper
{
    int HttpResponse { get; set; }
    Task GetExternal();
    Task ForceSync();
    Task Sync(List<ExpenseExternal> externalExpenses);
}
