/*
 * Tests how external expenses merge into the local expense table through
 * ISyncExternalExpensesTaskHelper, and how ExpenseManager reads and writes the rows the app lists,
 * on a phone signed in by single sign-on against the loopback server. Input comes either from an
 * externos.json written on the server side and fetched by tapping Refresh, or from ExpenseExternal
 * lists passed straight to Sync. Results are read from the screen text Do returns and from Local,
 * which includes soft-deleted rows. SignedIn resets the static App.UserSettingDetails, so each
 * test reads the user id only after signing in.
 */
using CommunityToolkit.Mvvm.Messaging;
using SQLite;
using CYBERO.MobileMaui;
using CYBERO.MobileMaui.Data;
using CYBERO.MobileMaui.Helpers;
using CYBERO.MobileMaui.Managers;
using CYBERO.MobileMaui.Messages;
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.ViewModels;
using CYBERO.MobileMaui.Views.Startup;
using TE.Host;
using static TE.MobileMaui.Tests.TestPhone;

namespace TE.MobileMaui.Tests;

public class ExternalTests
{

    /// <summary>
    /// Builds one server-side external expense as an anonymous object whose property names become
    /// the JSON keys in externos.json. Fechamod is fixed at 100, and Observacion, URLOrigen and
    /// Titulo embed the guid so each row can be found in the screen text.
    /// </summary>
    static object External(int task, long user, string guid, double total) => new { IdTarea = task, IdUsuario = user, Guid = guid, Fecha = new DateTime(2026, 12, 1), Deleted = false, Fechamod = 100, Total = total, IdMonedaOrigen = "CLP", Observacion = "obs " + guid, URLOrigen = "https://origin.example/" + guid, Titulo = "t " + guid, NombreOrigen = "n" };

    [Fact]
    public async Task Refresh_MergesTheTasksExternalExpenses_InsertUpdateAndFlagDeleted()
    {
        var phone = SignedIn("external@example.com");
        var user = App.UserSettingDetails.IdUsuario;
        // Only task 9 is stored locally, so of the three server rows written next the test expects
        // the two with IdTarea 9 to appear and the task 8 row to be left out.
        await phone.Service<SQLiteAsyncConnection>().InsertAsync(new Tarea { Id = 9, Id_TipoTarea = 2, VistaPrincipalEtapa = 1 });
        WriteServerFile("externos.json", new[] { External(9, user, "ext-a", 250), External(9, user, "ext-b", 80), External(8, user, "other-task", 1) });

        // Each listed expense shows currency, amount with two decimals, the quoted Observacion and
        // its source number, and merged external rows carry source 3.
        var screen = phone.Do("go //ExpensesPage", "tap Refresh", "show");
        Assert.Contains("CLP 250.00 \"obs ext-a\" source 3", screen);
        Assert.Contains("CLP 80.00 \"obs ext-b\" source 3", screen);
        Assert.DoesNotContain("other-task", screen);
        // Opening the first listed expense, an external one, must leave CanEditMontoFecha false.
        phone.Do("touch 0");
        Assert.False(((ExpensePageViewModel)Current.BindingContext).CanEditMontoFecha);

        // A second refresh with ext-a at 300 and ext-b gone checks two paths: the existing row
        // takes the new total as Monto, and the row missing from the server stays but is flagged
        // Deleted.
        WriteServerFile("externos.json", new[] { External(9, user, "ext-a", 300) });
        phone.Do("go //ExpensesPage", "tap Refresh");
        Assert.Equal(300, Local(phone).Single(e => e.Guid == "ext-a").Monto);
        Assert.True(Local(phone).Single(e => e.Guid == "ext-b").Deleted);
    }

    [Fact]
    public async Task Merge_UpdatesOnlyItsFields_DeletesOnMatchingFechamod_FlagsMissing_InsertsNew()
    {
        var phone = SignedIn("merge@example.com");
        var user = App.UserSettingDetails.IdUsuario;
        var db = phone.Service<SQLiteAsyncConnection>();
        // Every stored source-3 row has Fechamod 5, Tipo 2, an earlier Fecha and Observacion old,
        // so the asserts can tell overwritten fields from kept ones; m-b differs only by Status 1.
        Expense Source3(string guid, int status = 0) => new() { Guid = guid, IdUsuario = user, Source = 3, Fechamod = 5, Status = status, Tipo = 2, Fecha = new DateTime(2026, 1, 2), Monto = 1, Observacion = "old" };
        // m-e is a source-1 row and must stay unflagged although it is absent from the external
        // list.
        await db.InsertAllAsync(new[] { Source3("m-a"), Source3("m-b", 1), Source3("m-c"), Source3("m-c2"), Source3("m-d"), new Expense { Guid = "m-e", IdUsuario = user, Source = 1, Observacion = "mine" } });
        // Items default to Fechamod 5, equal to the stored rows; m-c2 passes 6 so its delete flag
        // does not match.
        ExpenseExternal Item(string guid, bool deleted = false, long fechamod = 5) => new() { Guid = guid, Deleted = deleted, Fechamod = fechamod, Fecha = new DateTime(2026, 3, 4), Total = 77, IdMonedaOrigen = "EUR", Observacion = "new", URLOrigen = "u", Titulo = "t", NombreOrigen = "n" };

        // Expected outcome per guid: m-a updated; m-b, Status 1 with a matching delete, removed
        // outright; m-c, Status 0 with a matching delete, flagged Deleted; m-c2 left as it was;
        // m-d, absent from the list, flagged Deleted; m-new inserted.
        Await(() => phone.Service<ISyncExternalExpensesTaskHelper>().Sync(new List<ExpenseExternal> { Item("m-a"), Item("m-b", true), Item("m-c", true), Item("m-c2", true, 6), Item("m-new") }));

        var rows = Local(phone).ToDictionary(e => e.Guid);
        var a = rows["m-a"];
        // Copied fields: Total becomes Monto and IdMonedaOrigen becomes IdMoneda, plus
        // Observacion, URLOrigen, Titulo and NombreOrigen.
        Assert.Equal((77.0, "EUR", "new", "u", "t", "n"), (a.Monto, a.IdMoneda, a.Observacion, a.URLOrigen, a.Titulo, a.NombreOrigen));
        // Fecha and Tipo keep their stored values even though the item carries a different Fecha.
        Assert.Equal((new DateTime(2026, 1, 2), 2, false), (a.Fecha, a.Tipo, a.Deleted));
        Assert.False(rows.ContainsKey("m-b"));
        Assert.True(rows["m-c"].Deleted);
        Assert.False(rows["m-c2"].Deleted);
        // Observacion still being old shows m-c2 was skipped as a whole, not just its delete.
        Assert.Equal("old", rows["m-c2"].Observacion);
        Assert.True(rows["m-d"].Deleted);
        Assert.False(rows["m-e"].Deleted);
        // New rows are stamped with Source 3 and the signed-in user's id, neither of which the
        // item carries.
        Assert.Equal((short)3, rows["m-new"].Source);
        Assert.Equal(user, rows["m-new"].IdUsuario);
    }

    [Fact]
    public async Task Merge_WithNothingToChangeSendsNothing_AndUnauthorizedSignsOut()
    {
        var phone = SignedIn("unchanged@example.com");
        var messages = 0;
        var recipient = new object();
        // The registration is weak, so recipient is kept alive by GC.KeepAlive until the count has
        // been checked.
        WeakReferenceMessenger.Default.Register<UpdateExpensesListMessage>(recipient, (r, m) => messages++);
        // An empty list against an empty table has nothing to insert, update or flag, and must
        // send no list-update message.
        Await(() => phone.Service<ISyncExternalExpensesTaskHelper>().Sync(new List<ExpenseExternal>()));
        Assert.Equal(0, messages);
        Assert.Empty(Local(phone));
        GC.KeepAlive(recipient);

        // A stored task gives GetExternal something to request; the forged token is then refused,
        // and the app must sign out to LoginPage and drop the stored session.
        await phone.Service<SQLiteAsyncConnection>().InsertAsync(new Tarea { Id = 10, Id_TipoTarea = 2, VistaPrincipalEtapa = 1 });
        App.UserSettingDetails.Token = "Bearer forged";
        Await(() => phone.Service<ISyncExternalExpensesTaskHelper>().GetExternal());
        Phone.Settle();
        Assert.IsType<LoginPage>(Current);
        Assert.False(Preferences.ContainsKey("UserSettingDetails"));
    }

    [Fact]
    public async Task ExpenseManager_ReadsAndWritesTheRowsTheAppShows()
    {
        var phone = SignedIn("manager@example.com");
        var user = App.UserSettingDetails.IdUsuario;
        // SaveExpense returns the row's Guid, which starts with the user id.
        var guid = ExpenseManager.SaveExpense(new Expense { IdUsuario = user, Observacion = "older", Fecha = new DateTime(2026, 5, 1), ServerIdGasto = 501, Fechamod = 10 });
        Assert.StartsWith(user.ToString(), guid);
        // Having an ImagenUrl, this is the only one of the three rows that
        // GetExpensesImagenNotDownloaded returns.
        ExpenseManager.SaveExpense(new Expense { IdUsuario = user, Observacion = "newer", Fecha = new DateTime(2026, 6, 1), Fechamod = 20, ImagenUrl = "http://x/a.jpg" });
        ExpenseManager.SaveExpense(new Expense { IdUsuario = user, Observacion = "in report", Fecha = new DateTime(2026, 7, 1), IdRendicion = 3, Fechamod = 30 });

        Assert.Equal("older", ExpenseManager.GetExpense(guid).Observacion);
        Assert.Equal(guid, ExpenseManager.GetExpenseByServerIdGasto(501).Guid);
        // Without a Fechamod bound, rows come newest Fecha first and the row with an IdRendicion
        // is left out.
        Assert.Equal(new[] { "newer", "older" }, ExpenseManager.GetExpenses(user).Select(e => e.Observacion));
        // With 15, rows with Fechamod above it return, the report row included: newer (20) and in
        // report (30), but not older (10). OrderBy only fixes the order compared.
        Assert.Equal(new[] { "newer", "in report" }, ExpenseManager.GetExpenses(user, 15).Select(e => e.Observacion).OrderBy(x => x != "newer"));
        Assert.Equal("newer", Assert.Single(ExpenseManager.GetExpensesImagenNotDownloaded(user)).Observacion);
        Assert.Contains("\"older\"", phone.Do("go //ExpensesPage", "show"));

        // DeleteExpense looks the row up by ServerIdGasto and returns 1 for the one row removed;
        // since Local includes soft-deleted rows, its absence shows a real removal.
        Assert.Equal(1, ExpenseManager.DeleteExpense(501));
        Assert.DoesNotContain(Local(phone), e => e.Guid == guid);
    }
}
