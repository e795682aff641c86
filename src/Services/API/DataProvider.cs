using SQLite;
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Services.API;

/// <summary>
/// Local rows for the background helpers, over the app's database.
/// </summary>
public class DataProvider : IDataProvider
{
    private readonly SQLiteAsyncConnection _database;

    public DataProvider(SQLiteAsyncConnection database)
    {
        _database = database;
    }

    /// <summary>
    /// The stored rows of the list's item type; soft-deleted rows are left out.
    /// </summary>
    public async Task<T> GetLocalValue<T>() where T : System.Collections.IList, new()
    {
        var mapping = await _database.GetMappingAsync(typeof(T).GetGenericArguments()[0]);
        var rows = await _database.QueryAsync(mapping, $"SELECT * FROM \"{mapping.TableName}\"");
        var list = new T();
        foreach (var row in rows.Where(x => x is not DBBase item || !item.Deleted))
            list.Add(row);
        return list;
    }

    /// <summary>
    /// Inserts or replaces the merged rows as they are, keeping the Fechamod they came with.
    /// </summary>
    public async Task CreateExternalExpensesBatch(List<Expense> expenses, long idUsuario)
    {
        await _database.InsertAllAsync(expenses, "OR REPLACE");
    }
}
