/*
 * Result of GetExpensesUpdated: the changed rows and the watermark that Sync stores in
 * LastSyncCloud.
 */
namespace CYBERO.MobileMaui.Models
{
    public class LastSync
    {
        public List<Expense> Expenses { get; set; }
        public long DateSync { get; set; }
    }
}
