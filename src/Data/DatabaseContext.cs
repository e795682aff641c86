/*
 * Wraps one SQLite async connection in generic helpers for any DBBase row type. List reads filter
 * on the Deleted and Synced flags or load whole tables for in-memory predicates, while inserts and
 * updates stamp Fechamod with the current UTC ticks before writing, so callers never set it
 * themselves.
 */
using SQLite;
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Data;

public class DatabaseContext
{
    private readonly SQLiteAsyncConnection _database;

    public DatabaseContext(SQLiteAsyncConnection database)
    {
        _database = database;
    }

    /// <summary>
    /// Soft-deleted rows are excluded, and the Where expression is translated to SQL by the Table
    /// query rather than run in memory.
    /// </summary>
    public async Task<List<T>> GetAllItemsAsync<T>() where T : DBBase, new()
    {
        return await _database.Table<T>().Where(x => x.Deleted == false).ToListAsync();
    }

    public async Task<List<T>> GetAllItemsSyncedAsync<T>() where T : DBBase, new()
    {
        return await _database.Table<T>().Where(x => x.Deleted == false && x.Synced == true).ToListAsync();
    }

    /// <summary>
    /// Unlike the list readers, lookups by Id or Guid do not check Deleted, and they return null
    /// when no row matches.
    /// </summary>
    public async Task<T> GetItemAsync<T>(int id) where T : DBBase, new()
    {
        return await _database.Table<T>().FirstOrDefaultAsync(x => x.Id == id);
    }

    public async Task<T> GetItemByGuidAsync<T>(string guid) where T : DBBase, new()
    {
        return await _database.Table<T>().FirstOrDefaultAsync(x => x.Guid == guid);
    }

    public async Task<List<T>> GetItemsAsync<T>(Func<T, bool> predicate) where T : DBBase, new()
    {
        // The predicate is a Func, so the whole table is loaded and filtered in memory.
        return (await _database.Table<T>().ToListAsync()).Where(predicate).ToList();
    }

    public async Task<List<T>> ValidateItemsAsync<T>(Func<T, bool> predicate) where T : DBBase, new()
    {
        return (await _database.Table<T>().ToListAsync()).Where(predicate).ToList();
    }

    public async Task DeleteAllItemsAsync<T>(string sql) where T : DBBase, new()
    {
        // The caller's SQL is placed between a statement that turns foreign-key enforcement off
        // and one that turns it back on, separated only by spaces.
        await _database.QueryAsync<T>(string.Format("PRAGMA foreign_keys = OFF {0} PRAGMA foreign_keys = ON", sql));
    }

    public async Task UpdateItemAsync<T>(T item) where T : DBBase, new()
    {
        // Ticks count 100-nanosecond intervals, so later edits get larger Fechamod values while
        // the clock moves forward.
        item.Fechamod = DateTime.UtcNow.Ticks;
        await _database.UpdateAsync(item);
    }

    public async Task UpdateItemsAsync<T>(List<T> items) where T : DBBase, new()
    {
        // DateTime.UtcNow is read once per item, so items in one batch may carry slightly
        // different stamps.
        items.ForEach(x => x.Fechamod = DateTime.UtcNow.Ticks);
        await _database.UpdateAllAsync(items);
    }

    public async Task DeleteItemAsync<T>(T item) where T : DBBase, new()
    {
        // Removes the row outright and leaves Fechamod alone, unlike a soft delete through the
        // Deleted flag.
        await _database.DeleteAsync(item);
    }

    public async Task AddItemAsync<T>(T item) where T : DBBase, new()
    {
        item.Fechamod = DateTime.UtcNow.Ticks;
        await _database.InsertAsync(item);
    }

    public async Task AddItemsAsync<T>(List<T> items) where T : DBBase, new()
    {
        items.ForEach(x => x.Fechamod = DateTime.UtcNow.Ticks);
        await _database.InsertAllAsync(items);
    }
}
