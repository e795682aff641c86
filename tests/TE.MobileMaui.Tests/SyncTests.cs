/*
 * Tests the cloud sync run by ISyncHelper.Sync: device registration, upload of local expenses,
 * download of server changes with both receipt image sizes, and reporting when a pull fails.
 * Another device is imitated by posting multipart requests to the server with the signed-in user's
 * token. Results are checked in the server's JSON files under ServerData and in the phone's rows.
 * LastSyncCloud marks a completed pull and must advance only when a run succeeds.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYBERO.MobileMaui;
using CYBERO.MobileMaui.Data;
using CYBERO.MobileMaui.Helpers;
using CYBERO.MobileMaui.Models;
using TE.Host;
using static TE.MobileMaui.Tests.TestPhone;

namespace TE.MobileMaui.Tests;

public class SyncTests
{
    /// <summary>
    /// Another device of the same user sends an expense, with a receipt file, straight to the server.
    /// </summary>
    static async Task<JObject> SendFromOtherDevice(object expense, string fileName)
    {
        using var http = new HttpClient();
        // The expense travels as a JSON string part named expense; a receipt, when given, is three
        // bytes in a part named file, and a null fileName sends no file part, as the deletion post
        // does.
        var content = new MultipartFormDataContent { { new StringContent(JsonConvert.SerializeObject(expense)), "expense" } };
        if (fileName != null) content.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "file", fileName);
        var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "/expense/sendExpense") { Content = content };
        // The stored token already holds its Bearer scheme, so Parse splits it into scheme and
        // parameter.
        request.Headers.Authorization = AuthenticationHeaderValue.Parse(App.UserSettingDetails.Token);
        // Callers read ServerIdGasto and ImagenUrl from the returned JSON.
        return JObject.Parse(await (await http.SendAsync(request)).Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Await gives Sync up to 30 seconds and does not fail on a timeout; the asserts that follow
    /// do.
    /// </summary>
    static void Sync(TestPhone phone) => Await(() => phone.Service<ISyncHelper>().Sync());

    [Fact]
    public async Task Sync_RegistersDevice_PushesLocal_PullsServerChanges_DownloadsImages()
    {
        var phone = SignedIn("sync@example.com");
        var user = App.UserSettingDetails.IdUsuario;
        // SyncDeviceId set to true makes the next sync register device-1, and the flag must be
        // false afterwards.
        App.UserSettingDetails.DeviceId = "device-1";
        App.UserSettingDetails.SyncDeviceId = true;
        // This row has no ServerIdGasto yet; after the push the server copy must have a positive
        // one.
        await phone.Service<DatabaseContext>().AddItemAsync(new Expense { Guid = user + "local", IdUsuario = user, Monto = 5, Observacion = "local", Fecha = DateTime.Today });
        var other = await SendFromOtherDevice(new { Guid = user + "other", Monto = 9.5, Observacion = "other device", Fecha = DateTime.Today }, "ticket.jpg");
        var before = App.UserSettingDetails.LastSyncCloud;

        Sync(phone);

        Assert.False(App.UserSettingDetails.SyncDeviceId);
        // Single shows that device-1 is registered once for this user.
        Assert.Single(ServerFile("users.json").Where(u => (string)u["email"] == "sync@example.com").SelectMany(u => u["devices"]), d => (string)d == "device-1");
        Assert.Contains(ServerFile("expenses.json"), e => (string)e["Guid"] == user + "local" && (long)e["ServerIdGasto"] > 0);
        var pulled = Assert.Single(Local(phone), e => e.ServerIdGasto == (long)other["ServerIdGasto"]);
        Assert.Equal("other device", pulled.Observacion);
        Assert.True(pulled.ImagenBigDownloaded && pulled.ImagenSmallDownloaded);
        // The local image name is the server file name with dashes removed, kept in the phone's
        // data folder; the small copy adds _s before .jpg.
        var full = Path.Combine(phone.Data, Path.GetFileName((string)other["ImagenUrl"]).Replace("-", ""));
        Assert.True(File.Exists(full) && File.Exists(full.Replace(".jpg", "_s.jpg")));
        Assert.True(App.UserSettingDetails.LastSyncCloud > before);

        // A changed image on the server replaces the local one, both sizes.
        var changed = await SendFromOtherDevice(new { Guid = user + "other", ServerIdGasto = (long)other["ServerIdGasto"], Monto = 9.5, Observacion = "other device", Fecha = DateTime.Today }, "second.jpg");
        Sync(phone);
        pulled = Local(phone).Single(e => e.ServerIdGasto == (long)other["ServerIdGasto"]);
        Assert.Equal((string)changed["ImagenUrl"], pulled.ImagenUrl);
        Assert.EndsWith("second.jpg", pulled.Imagen);
        Assert.True(File.Exists(pulled.Imagen.Replace(".jpg", "_s.jpg")));

        // A deletion on the server removes the local row.
        await SendFromOtherDevice(new { Guid = user + "other", ServerIdGasto = (long)other["ServerIdGasto"], Deleted = true }, null);
        Sync(phone);
        Assert.DoesNotContain(Local(phone), e => e.ServerIdGasto == (long)other["ServerIdGasto"]);
    }

    [Fact]
    public async Task FailedPull_KeepsLastSyncCloud_ReportsServerErrorsButNotInvalidToken()
    {
        var phone = SignedIn("fail@example.com");
        var lastSync = App.UserSettingDetails.LastSyncCloud;
        var expenses = ServerFile("expenses.json");
        // Invalid JSON replaces expenses.json for one sync and finally restores it, so later steps
        // see the data again even if Sync throws.
        File.WriteAllText(Path.Combine(ServerData, "expenses.json"), "{ broken");
        try { Sync(phone); }
        finally { WriteServerFile("expenses.json", expenses); }
        Assert.Equal(lastSync, App.UserSettingDetails.LastSyncCloud);
        // reports keeps the count of error reports for the final comparison.
        var reports = ServerFile("errors.json").Count;
        Assert.True(reports > 0);

        // A send or scan that fails for another reason than the session keeps its own error.
        var user = App.UserSettingDetails.IdUsuario;
        // The image path does not exist, so both SendExpense and ScanExpense throw
        // FileNotFoundException.
        var missing = new Expense { Guid = user + "missing", IdUsuario = user, Fecha = DateTime.Today, UploadImage = true, Imagen = Path.Combine(phone.Data, "missing.jpg"), ImagenBigDownloaded = true };
        var service = phone.Service<CYBERO.MobileMaui.Services.IExpenseService>();
        await Assert.ThrowsAsync<FileNotFoundException>(() => service.SendExpense(missing));
        await Assert.ThrowsAsync<FileNotFoundException>(() => service.ScanExpense(missing));
        // EXPENSESEND_URI is a private static field, read and replaced by reflection and restored
        // in finally; nothing listens on loopback port 1, so the WebException carries no Response.
        var send = typeof(CYBERO.MobileMaui.Services.ExpenseService).GetField("EXPENSESEND_URI", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        var address = send.GetValue(null);
        send.SetValue(null, "http://127.0.0.1:1/expense/sendExpense");
        try { Assert.Null((await Assert.ThrowsAsync<System.Net.WebException>(() => service.SendExpense(new Expense { Guid = user + "offline", IdUsuario = user }))).Response); }
        finally { send.SetValue(null, address); }

        // An expired token with an unknown refresh token fails the sync on the session;
        // LastSyncCloud stays and errors.json gains no report.
        App.UserSettingDetails.Token = "Bearer expired";
        App.UserSettingDetails.RefreshToken = "unknown";
        Sync(phone);
        Assert.Equal(lastSync, App.UserSettingDetails.LastSyncCloud);
        Assert.Equal(reports, ServerFile("errors.json").Count);
    }
}
