/*
 * Contract for syncing, pushing one or all local expenses, and deleting offline ones.
 */
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Helpers
{
    public interface ISyncHelper
    {
        Task Sync();
        Task PushExpense(Expense expense);
        Task PushLocalExpenses();
        Task DeleteOfflineExpense(Expense expense);
    }
}
