/*
 * Gives synchronous static access to expense rows through one lazily created TyEDatabase. Each
 * method waits on the database task with .Result, which blocks the calling thread and delivers
 * exceptions wrapped in AggregateException.
 */
using CYBERO.MobileMaui.Data;
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Managers
{
    public static class ExpenseManager
    {
        static TyEDatabase database;

        /// <summary>
        /// Created on first use and reused for every later call.
        /// </summary>
        static TyEDatabase Database
        {
            get
            {
                if (database == null)
                {
                    database = new TyEDatabase();
                }
                return database;
            }
        }

        public static Expense GetExpense(string guid)
        {
            return Database.GetExpense(guid).Result;
        }

        public static Expense GetExpenseByServerIdGasto(long id)
        {
            return Database.GetExpenseByServerIdGasto(id).Result;
        }

        public static List<Expense> GetExpenses(long idUsuario)
        {
            // Keeps only rows whose IdRendicion is 0 or less, newest Fecha first.
            return new List<Expense>(Database.GetExpenses(idUsuario).Result.Where(x => x.IdRendicion <= 0).OrderByDescending(x => x.Fecha));
        }

        public static List<Expense> GetExpenses(long idUsuario, long lastUpdate)
        {
            return new List<Expense>(Database.GetExpenses(idUsuario, lastUpdate).Result);
        }

        public static List<Expense> GetExpensesImagenNotDownloaded(long idUsuario)
        {
            return new List<Expense>(Database.GetExpensesImagenNotDownloaded(idUsuario).Result);
        }

        public static string SaveExpense(Expense expense)
        {
            // Assigns the Guid key before saving when it is missing: IdUsuario 42 gives "42"
            // followed by a new 36-character GUID string.
            if (String.IsNullOrEmpty(expense.Guid))
            {
                expense.Guid = expense.IdUsuario + System.Guid.NewGuid().ToString();
            }
            return Database.SaveExpense(expense).Result;
        }

        public static int DeleteExpense(long id)
        {
            return Database.DeleteExpense(id).Result;
        }
    }
}
