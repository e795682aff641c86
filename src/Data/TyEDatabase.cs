/*
 * Reads and writes Expense rows through its own async SQLite connection to the app's database
 * file, and creates the table when built. Single rows are found by local Guid or by server id. The
 * lists filter by user and skip soft-deleted rows, except the changed-since query.
 */
using SQLite;
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Data;

/// <summary>
/// Expense queries over the app's database file, for ExpenseManager.
/// </summary>
public class TyEDatabase
{
    private readonly SQLiteAsyncConnection _database;

    public TyEDatabase()
    {
        _database = new SQLiteAsyncConnection(Constants.DatabasePath);
        // Wait blocks the constructor until the table exists, so queries made afterwards find it.
        _database.CreateTableAsync<Expense>().Wait();
    }

    public Task<Expense> GetExpense(string guid)
    {
        // Returns null when no row has that Guid.
        return _database.Table<Expense>().FirstOrDefaultAsync(x => x.Guid == guid);
    }

    public Task<Expense> GetExpenseByServerIdGasto(long id)
    {
        return _database.Table<Expense>().FirstOrDefaultAsync(x => x.ServerIdGasto == id);
    }

    public Task<List<Expense>> GetExpenses(long idUsuario)
    {
        return _database.Table<Expense>().Where(x => x.IdUsuario == idUsuario && x.Deleted == false).ToListAsync();
    }

    /// <summary>
    /// Rows changed after lastUpdate, deleted ones included.
    /// </summary>
    public Task<List<Expense>> GetExpenses(long idUsuario, long lastUpdate)
    {
        return _database.Table<Expense>().Where(x => x.IdUsuario == idUsuario && x.Fechamod > lastUpdate).ToListAsync();
    }

    public Task<List<Expense>> GetExpensesImagenNotDownloaded(long idUsuario)
    {
        // Rows with an image URL whose large or small copy is still not downloaded.
        return _database.Table<Expense>().Where(x => x.IdUsuario == idUsuario && x.Deleted == false && x.ImagenUrl != null && x.ImagenUrl != ""
                                                    && (x.ImagenBigDownloaded == false || x.ImagenSmallDownloaded == false)).ToListAsync();
    }

    public async Task<string> SaveExpense(Expense expense)
    {
        // Replaces any row with the same primary key instead of failing on the duplicate.
        await _database.InsertOrReplaceAsync(expense);
        return expense.Guid;
    }

    /// <summary>
    /// Removes the rows of that server id; returns how many went.
    /// </summary>
    public Task<int> DeleteExpense(long id)
    {
        return _database.Table<Expense>().DeleteAsync(x => x.ServerIdGasto == id);
    }
}
