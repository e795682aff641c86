using CommunityToolkit.Mvvm.Messaging;
using CYBERO.MobileMaui;
using CYBERO.MobileMaui.Data;
using CYBERO.MobileMaui.Helpers;
using CYBERO.MobileMaui.Messages;
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.ViewModels;
using CYBERO.MobileMaui.Views;
using TE.Host;
using static TE.MobileMaui.Tests.TestPhone;

namespace TE.MobileMaui.Tests;

public class ExpenseTests
{
    /// <summary>
    /// The Guid is the user id joined with the note, so notes must differ within one test to keep
    /// Guids apart, and every row has the same amount, so list lines differ only by note and date.
    /// </summary>
    static Expense Row(long user, string note, DateTime fecha) => new() { Guid = user + note, IdUsuario = user, Monto = 10, Observacion = note, Fecha = fecha, Synced = true, ServerIdGasto = 0 };

    /// <summary>
    /// Environment variables are process-wide, so CAMERA_IMAGE keeps pointing at this four-byte
    /// receipt.jpg for every later test in the same process, not just for this phone.
    /// </summary>
    static TestPhone WithCamera(string email)
    {
        var photo = Path.Combine(Directory.CreateTempSubdirectory("te-camera").FullName, "receipt.jpg");
        File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
        Environment.SetEnvironmentVariable("CAMERA_IMAGE", photo);
        return SignedIn(email);
    }

    [Fact]
    public async Task List_ShowsOwnFreeExpensesNewestFirstInGroups_TouchOpens_HoldSelects_MessageReloads()
    {
        var phone = SignedIn("list@example.com");
        var user = App.UserSettingDetails.IdUsuario;
        var db = phone.Service<DatabaseContext>();
        // Six rows are seeded but only three should be listed: the one with IdRendicion, the
        // Deleted one and the one of another user (user + 1000) are expected to be left out.
        await db.AddItemAsync(Row(user, "older", new DateTime(2026, 10, 3)));
        await db.AddItemAsync(Row(user, "newer", new DateTime(2026, 11, 20)));
        var scan = Row(user, "scan", new DateTime(2026, 11, 21));
        scan.ScanImage = true; scan.Scanning = true;
        await db.AddItemAsync(scan);
        var inReport = Row(user, "in report", new DateTime(2026, 11, 22)); inReport.IdRendicion = 4;
        var deleted = Row(user, "deleted", new DateTime(2026, 11, 22)); deleted.Deleted = true;
        await db.AddItemAsync(inReport);
        await db.AddItemAsync(deleted);
        await db.AddItemAsync(Row(user + 1000, "other user", new DateTime(2026, 11, 22)));

        var screen = phone.Do("go //ExpensesPage", "show");
        // Keeps only month headers (lines containing ==) and item lines (starting with [). The
        // expected 5 is two month headers plus three expenses: scan, the latest date, comes first,
        // then newer, and older sits alone under the earlier month.
        var lines = screen.Split('\n').Where(l => l.TrimStart().StartsWith("[") || l.Contains("==")).Select(l => l.Trim()).ToList();
        Assert.Equal(5, lines.Count);
        Assert.StartsWith("== November 2026", lines[0]);
        Assert.Contains("\"scan\"", lines[1]);
        Assert.Contains("Completar manualmente", lines[1]);
        Assert.Contains("\"newer\"", lines[2]);
        Assert.StartsWith("== October 2026", lines[3]);
        // lines[4] is the older expense; only the scanning row should carry the manual-completion
        // label.
        Assert.DoesNotContain("Completar manualmente", lines[4]);
        Assert.Contains("ShowMagicScanButton = True", screen);

        var vm = (ExpensesViewModel)Current.BindingContext;
        // Item indexes count expenses only, not headers, so hold 1 hits newer (scan is 0). Holding
        // switches to multiple selection with that item selected, and touch 1 in that mode
        // deselects it again.
        phone.Do("hold 1");
        Assert.Equal(SelectionMode.Multiple, vm.SelectionMode);
        Assert.Equal("newer", ((Expense)Assert.Single(vm.SelectedExpenses)).Observacion);
        phone.Do("touch 1");
        Assert.Empty(vm.SelectedExpenses);

        await db.AddItemAsync(Row(user, "arrived", new DateTime(2026, 11, 23)));
        // The newly inserted row should appear only after this message is sent on the UI thread;
        // Eventually repeats the check, giving the reload time to finish.
        Phone.Run(() => WeakReferenceMessenger.Default.Send(new UpdateExpensesListMessage(null)));
        Assert.True(Eventually(() => phone.Do("show").Contains("\"arrived\"")));

        // With arrived now newest, the order is arrived 0, scan 1, newer 2, so touch 2 opens
        // newer.
        phone.Do("touch 2");
        Assert.IsType<ExpensePage>(Current);
        Assert.Equal("newer", ((ExpensePageViewModel)Current.BindingContext).Observacion);
    }

    [Fact]
    public void NewExpense_RefusesFirstMissingField_SavesStoresPushesAndRemembersCurrency_EditKeepsGuid()
    {
        var phone = SignedIn("new@example.com");
        // With both fields empty, only the amount is reported, so the form stops at the first
        // missing field; once Monto is set, the note is the next one reported.
        var screen = phone.Do("go //ExpensesPage", "go ExpensePage", "tap Save");
        Assert.Contains("[toast] Complete el monto", screen);
        Assert.DoesNotContain("Complete la observación", screen);
        Assert.Contains("[toast] Complete la observación", phone.Do("set Monto 12.5", "tap Save"));
        // A non-numeric Monto shows the parse error as the toast. None of the three refused saves
        // may write a row or leave the form.
        Assert.Contains("[toast] The input string 'doce'", phone.Do("set Monto doce", "set Observacion Taxi", "tap Save"));
        Assert.Empty(Local(phone));
        Assert.IsType<ExpensePage>(Current);

        screen = phone.Do("set Monto 12.5", "set SelectedMoneda USD", "set SelectedTipo Fondo", "tap Save", "wait 0.5", "show");
        Assert.Contains("[toast] Gasto guardado", screen);
        Assert.IsType<ExpensesPage>(Current);
        Assert.Contains("USD 12.50 \"Taxi\"", screen);
        Assert.Equal("USD", App.UserSettingDetails.Moneda);
        var saved = Assert.Single(Local(phone));
        Assert.Equal(3, saved.Tipo);
        // A ServerIdGasto above zero shows that the server's answer was written back to the local
        // row.
        Assert.True(saved.Synced && saved.ServerIdGasto > 0);
        Assert.Contains(ServerFile("expenses.json"), e => (string)e["Guid"] == saved.Guid && (string)e["Observacion"] == "Taxi");

        phone.Do("touch 0", "set Observacion Taxi al centro", "tap Save", "wait 0.5");
        Assert.Equal(saved.Guid, Assert.Single(Local(phone)).Guid);
        Assert.Contains(ServerFile("expenses.json"), e => (string)e["Guid"] == saved.Guid && (string)e["Observacion"] == "Taxi al centro");
    }

    [Fact]
    public void ReceiptPhoto_ReturnsToTheFormWithTheFile_ViewerGoesBackKeepingIt_SaveUploadsIt()
    {
        var phone = WithCamera("photo@example.com");
        // tap Close leaves the camera without a photo, and the form must come back with its typed
        // note intact.
        phone.Do("tap Nuevo gasto", "set Monto 30", "set Observacion Hotel", "tap Comprobante", "tap Close");
        Assert.Equal("Hotel", ((ExpensePageViewModel)Current.BindingContext).Observacion);

        // After TakePhoto, the form's Image path must lie under the phone's data folder, not at
        // the temp path the camera file was written to.
        phone.Do("tap Comprobante", "tap TakePhoto");
        var form = (ExpensePageViewModel)Current.BindingContext;
        Assert.StartsWith(phone.Data, form.Image);
        Assert.Equal("Hotel", form.Observacion);

        // The viewer is in image mode and offers a retake item; back must return to the form with
        // Monto still holding the text "30".
        var screen = phone.Do("tap ViewReceipt", "show");
        Assert.Contains("IsImage = True", screen);
        Assert.Contains("toolbar \"Tomar otra foto\"", screen);
        phone.Do("back");
        Assert.Equal("30", ((ExpensePageViewModel)Current.BindingContext).Monto);

        // A form opened by tap Nuevo gasto ends on the dashboard after saving, while the
        // list-started flow of the previous test ends on ExpensesPage.
        phone.Do("tap Save", "wait 0.5");
        Assert.IsType<DashboardPage>(Current);
        Assert.Contains("\"Hotel\"", phone.Do("go //ExpensesPage", "show"));
        var stored = ServerFile("expenses.json").Single(e => (string)e["Observacion"] == "Hotel");
        Assert.True(File.Exists(Path.Combine(ServerData, "files", Path.GetFileName((string)stored["ImagenUrl"]))));
        var local = Assert.Single(Local(phone));
        // After the upload, UploadImage must be cleared, and ImagenSmall must name a file that
        // exists on the phone.
        Assert.False(local.UploadImage);
        Assert.True(File.Exists(local.ImagenSmall));

        // A new photo for the synced expense: the next sync still leaves its card a file.
        phone.Do("touch 0", "tap ViewReceipt", "tap Tomar otra foto", "tap TakePhoto", "tap Save", "wait 0.5", "tap Refresh", "wait 0.5");
        Assert.True(File.Exists(Assert.Single(Local(phone)).ImagenSmall));
    }

    [Fact]
    public void MagicScan_HelpFirstTime_PhotoBecomesScanningExpense_CompletedManuallyIsSentAsOrdinary()
    {
        var phone = WithCamera("scan@example.com");
        // The first Scan shows the help popup before the camera opens; Entendido closes it and
        // lands on CameraPage, where Help reopens it.
        var screen = phone.Do("go //ExpensesPage", "tap Scan", "show");
        Assert.Contains("page: MagicScanHelpPopup", screen);
        phone.Do("tap Entendido");
        Assert.IsType<CameraPage>(Current);
        Assert.Contains("page: MagicScanHelpPopup", phone.Do("tap Help", "show"));
        phone.Do("tap Entendido", "tap TakePhoto", "wait 0.5");

        var scan = Assert.Single(Local(phone));
        Assert.True(scan.ScanImage && scan.Scanning && scan.Synced);
        Assert.True(File.Exists(scan.ImagenSmall));
        Assert.Contains(ServerFile("expenses.json"), e => (string)e["Guid"] == scan.Guid && (bool)e["ScanImage"]);
        Assert.Contains("Completar manualmente", phone.Do("show"));

        // A scanning expense opens with the form hidden until CompletarManual. Saving then goes
        // through sendExpense, whose sent fields replace the stored record, so the client must
        // send ScanImage as false.
        phone.Do("touch 0");
        Assert.False(((ExpensePageViewModel)Current.BindingContext).ShowForm);
        phone.Do("tap CompletarManual", "set Monto 15", "set Observacion Peaje", "tap Save", "wait 0.5");
        Assert.Contains(ServerFile("expenses.json"), e => (string)e["Guid"] == scan.Guid && !(bool)e["ScanImage"] && (string)e["Observacion"] == "Peaje");
    }

    [Fact]
    public void ReceiptViewer_ShowsADocumentInItsWebView()
    {
        var phone = SignedIn("doc@example.com");
        // A pdf receipt opened with reTakePhoto=false shows a web view of the URL and no toolbar
        // at all.
        var screen = phone.Do("go //ExpensesPage", $"go ReceiptPage?Receipt={BaseUrl}/files/nota.pdf&reTakePhoto=false", "show");
        Assert.Contains("IsImage = False", screen);
        Assert.Contains($"web {BaseUrl}/files/nota.pdf", screen);
        Assert.DoesNotContain("toolbar", screen);
    }

    [Fact]
    public void PushNotification_BringsTheUserToTheExpenses()
    {
        var phone = SignedIn("push@example.com");
        phone.Do("go //ExpensesPage", "go //DashboardPage", "push Nuevo gasto");
        Assert.IsType<ExpensesPage>(Current);
    }

    [Fact]
    public async Task Delete_MarksTheExpenseDeletedOnTheServerAndRemovesTheLocalRow()
    {
        var phone = SignedIn("delete@example.com");
        phone.Do("go //ExpensesPage", "go ExpensePage", "set Monto 8", "set Observacion Cafe", "tap Save", "wait 0.5");
        var guid = Assert.Single(Local(phone)).Guid;
        Assert.DoesNotContain("toolbar \"Eliminar\"", phone.Do("show"));
        Assert.Contains("toolbar \"Eliminar\"", phone.Do("hold 0", "show"));
        Assert.DoesNotContain("toolbar \"Eliminar\"", phone.Do("tap Eliminar", "show"));
        Assert.Empty(Local(phone));
        Assert.Contains(ServerFile("expenses.json"), e => (string)e["Guid"] == guid && (bool)e["Deleted"]);
    }

    [Fact]
    public async Task PushLocalExpenses_SendsPendingScansToScanReceipt_AndDeletedScansToSendExpense()
    {
        var phone = SignedIn("pending@example.com");
        var user = App.UserSettingDetails.IdUsuario;
        var image = Path.Combine(phone.Data, "pending.jpg");
        File.WriteAllBytes(image, new byte[] { 1, 2 });
        var pending = new Expense { Guid = user + "pending", IdUsuario = user, Fecha = DateTime.Today, ScanImage = true, UploadImage = true, Imagen = image, ImagenBigDownloaded = true };
        await phone.Service<DatabaseContext>().AddItemAsync(pending);
        Await(() => phone.Service<ISyncHelper>().PushLocalExpenses());
        var stored = ServerFile("expenses.json").Single(e => (string)e["Guid"] == pending.Guid);
        Assert.True((bool)stored["Scanning"]);

        var row = Local(phone).Single();
        row.Deleted = true; row.Synced = false;
        await phone.Service<DatabaseContext>().UpdateItemAsync(row);
        Await(() => phone.Service<ISyncHelper>().PushLocalExpenses());
        Assert.True((bool)ServerFile("expenses.json").Single(e => (string)e["Guid"] == pending.Guid)["Deleted"]);
    }
}
