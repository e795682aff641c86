/*
 * Contract for reading a table into a typed list and batch-saving merged external expenses.
 */
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Services.API;

public interface IDataProvider
{
    Task<T> GetLocalValue<T>() where T : System.Collections.IList, new();
    Task CreateExternalExpensesBatch(List<Expense> expenses, long idUsuario);
}
