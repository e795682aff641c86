/*
 * Contract for server expense calls: changes since a timestamp, sending, scanning, deleting and
 * fetching receipt images.
 */
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Services;

public interface IExpenseService
{
    Task<LastSync> GetExpensesUpdated(long lastUpdate);
    Task<bool> SendExpense(Expense expense);
    Task<bool> ScanExpense(Expense expense);
    Task<bool> DeleteExpense(Expense expense);
    Task<MemoryStream> GetExpenseImage(string url);
}
