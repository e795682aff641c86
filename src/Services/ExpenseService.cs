/*
 * Sends expenses to a remote server and keeps the local database in step with the server's
 * replies. Uploads of an expense, and of a receipt for scanning, are built by hand as
 * multipart/form-data bodies over HttpWebRequest. The sync query and the delete go through
 * BaseRequests. The public send and scan methods wrap private workers; on an authorization failure
 * they refresh the token once through BaseRequests.ReAuthenticate and retry once. After a 202
 * Accepted reply, a worker copies the server id and image URL onto the expense and saves it
 * through the injected DatabaseContext.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Text;
using System.Net;
using System.Collections.Generic;
using CYBERO.MobileMaui.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;
using System.Web;
using CYBERO.MobileMaui.Data;
using CYBERO.MobileMaui.Handlers;

namespace CYBERO.MobileMaui.Services;

public class ExpenseService : IExpenseService
{
     /// <summary>
     /// Local store: each successful send or scan writes the updated expense back through it, and a
     /// delete removes the row after the server call.
     /// </summary>
     private readonly DatabaseContext _context;

     public ExpenseService(DatabaseContext context)
     {
         _context = context;
     }

     #region Online

    private static string EXPENSECREATE_URI = UtilService.BASE_URL + "/expense/create";
    private static string EXPENSESENDIMAGE_URI = UtilService.BASE_URL + "/expense/sendImage?id={0}";
    /// <summary>
    /// Unlike the other addresses, this holds only a path and query, and GetExpensesUpdated passes
    /// it beside BASE_URL as a separate argument. For example, a lastUpdate of 1500 gives
    /// /expense/getLastSync?lastSync=1500.
    /// </summary>
    private static string EXPENSEUPDATED_URI = "/expense/getLastSync?lastSync={0}";
    private static string EXPENSEUPDATE_URI = UtilService.BASE_URL + "/expense/update";

    public async Task<LastSync> GetExpensesUpdated(long lastUpdate)
    {
        var uri = new Uri(UtilService.BASE_URL);
        var requestUri = string.Format(EXPENSEUPDATED_URI, lastUpdate);

        // The request is a POST with an empty body, so the time travels only in the query string.
        // A JSON reply of null deserializes to a null LastSync, which is returned as is.
        var result = await BaseRequests.BaseRequest(HttpMethod.Post, uri, requestUri, new StringContent(""));
        var response = JsonConvert.DeserializeObject<LastSync>(result);
        return response;
    }

    public async Task<bool> SendExpense(Expense expense)
    {
        try
        {
            return await SendExpenseWrapped(expense);
        }
        catch (WebException ex)
        {
            // Only a 401 triggers one refresh and one retry; any other web failure, one with no
            // response too, leaves with its own exception. If the retry fails, its exception
            // leaves the method unchanged, because the sibling catch below does not handle it.
            bool auth = (ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized;
            if (!auth) throw;
            if (auth)
            {
                var reAuth = await BaseRequests.ReAuthenticate(App.UserSettingDetails.RefreshToken);
                auth = !reAuth.hasError;
            }
            
            if (auth)
            {
                return await SendExpenseWrapped(expense);
            }
            else
            {
                // A failed refresh surfaces as a plain Exception with the message invalid_token,
                // which callers can tell apart from other failures.
                throw new Exception("invalid_token");
            }
        }
        catch (Exception)
        {
            throw;
        }
    }


    private async Task<bool> SendExpenseWrapped(Expense expense)
    {
        var attachmentName = "file";
        // Each request gets a fresh boundary: the prefix plus a Guid with its hyphens removed,
        // which is 32 hex characters.
        var boundary = "T&EExpress" + Guid.NewGuid().ToString().Replace("-", "");
        string crlf = "\r\n";
        string twoHyphens = "--";
        string tipoGasto = "expense";

        string url = EXPENSESEND_URI;

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.Headers["X-Api-Version"] = UtilService.API_VERSION;
        if (!string.IsNullOrEmpty(App.UserSettingDetails.Token)) request.Headers["Authorization"] = App.UserSettingDetails.Token;
        request.Headers["Culture"] = App.UserSettingDetails?.Culture ?? "";

        string result = "";

        request.Method = "POST";

        request.Accept = "application/json";
        request.ContentType = "multipart/form-data; boundary=" + boundary;

        // Each part opens with --boundary and the body closes with --boundary--. Every part header
        // is followed by an empty line (crlfBytes) before its content, and each part's content
        // ends with CRLF.
        byte[] boundaryBytes = Encoding.UTF8.GetBytes(twoHyphens + boundary + crlf);
        byte[] boundary2Bytes = Encoding.UTF8.GetBytes(twoHyphens + boundary + twoHyphens + crlf);
        byte[] expenseheaderBytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"" + tipoGasto + "\"" + crlf);
        byte[] crlfBytes = Encoding.UTF8.GetBytes(crlf);

        using (Stream requestStream = await request.GetRequestStreamAsync())
        {
            requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
            requestStream.Write(expenseheaderBytes, 0, expenseheaderBytes.Length);
            requestStream.Write(crlfBytes, 0, crlfBytes.Length);

            // The whole expense, local fields included, goes as JSON text in the form field named
            // expense.
            byte[] expenseBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(expense));
            requestStream.Write(expenseBytes, 0, expenseBytes.Length);
            requestStream.Write(crlfBytes, 0, crlfBytes.Length);

            // The file part is added only when the expense is flagged for upload and has a local
            // path; otherwise the body carries just the JSON part.
            if (expense.UploadImage && !string.IsNullOrEmpty(expense.Imagen))
            {

                // Keeps the text after the last slash, so /data/img/r1.jpg gives r1.jpg. With no
                // slash, LastIndexOf yields -1, the start index becomes 0, and the whole path is
                // used.
                string fileName = expense.Imagen.Substring(expense.Imagen.LastIndexOf("/") + 1);
                byte[] fileheaderBytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"" + attachmentName + "\";filename=\"" + fileName + "\"" + crlf);

                requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                requestStream.Write(fileheaderBytes, 0, fileheaderBytes.Length);
                requestStream.Write(crlfBytes, 0, crlfBytes.Length);

                // The image is read fully into memory before it is written, and a missing file
                // throws here, after the request stream is already open.
                using var fileStream = File.OpenRead(expense.Imagen);
                var ms = new MemoryStream();
                fileStream.CopyTo(ms);
                var filebytes = ms.ToArray();
                requestStream.Write(filebytes, 0, filebytes.Length);
                requestStream.Write(crlfBytes, 0, crlfBytes.Length);


            }
            requestStream.Write(boundary2Bytes, 0, boundary2Bytes.Length);

            requestStream.Flush();
        }

        using HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
        result = new StreamReader(response.GetResponseStream()).ReadToEnd();
        // HttpWebRequest throws WebException for error statuses such as 401, and SendExpense
        // catches those. Here only 202 Accepted counts as done; any other code that reaches this
        // line is read as a SyncError and thrown with its message.
        if (response.StatusCode == HttpStatusCode.Accepted)
        {
            var request2 = JsonConvert.DeserializeObject<Expense>(result);
            // The server id from before this send is kept, so the code below can tell whether the
            // expense already existed on the server.
            var idGasto = expense.ServerIdGasto;
            expense.ServerIdGasto = request2.ServerIdGasto;
            expense.UploadImage = false;
            expense.Synced = true;
            var v = "";
            // v holds the server's image URL, or stays empty when the server sent none.
            if (!string.IsNullOrEmpty(request2.ImagenUrl))
            {
                v = request2.ImagenUrl;
            }

            // The image fields change only when the server URL differs from the stored one. A new
            // expense (old id 0) that gets URL u back sets ImagenUrl to u and both downloaded
            // flags to true. An existing expense (old id 5) with a new URL gets both flags set to
            // false. An empty URL also clears the local path Imagen.
            if (v != expense.ImagenUrl)
            {
                expense.ImagenUrl = v;
                if (v == "")
                {
                    expense.Imagen = "";
                }

                if (idGasto > 0)
                {
                    expense.ImagenBigDownloaded = false;
                    expense.ImagenSmallDownloaded = false;
                }
                else
                {
                    expense.ImagenBigDownloaded = true;
                    expense.ImagenSmallDownloaded = true;
                }
            }

            // The expense is saved only on the 202 path, after UploadImage has been cleared, so a
            // later send posts no file part unless the flag is set again.
            await _context.UpdateItemAsync(expense);
        }
        else
        {
            var error = JsonConvert.DeserializeObject<SyncError>(result);
            throw new Exception(error.Message);
        }
        return true;
    }

    public async Task<bool> ScanExpense(Expense expense)
    {
        try
        {
            return await ScanExpenseWrapped(expense);
        }
        catch (Exception ex)
        {
            // Unlike SendExpense, an authorization failure is detected by the exception message
            // containing BaseRequests.DeniedAuth, not by a status code, so any exception type can
            // trigger the refresh.
            bool auth = ex.Message.Contains(BaseRequests.DeniedAuth);
            // Any other failure leaves with its own exception.
            if (!auth) throw;
            if (auth)
            {
                var reAuth = await BaseRequests.ReAuthenticate(App.UserSettingDetails.RefreshToken);
                auth = !reAuth.hasError;
            }

            if (auth)
            {
                // A failure on this retry, of any kind, is not caught again and leaves the method
                // unchanged.
                return await ScanExpenseWrapped(expense);
            }
            else
            {
                throw new Exception("invalid_token");
            }
        }
    }


    private static string EXPENSESEND_URI = UtilService.BASE_URL + "/expense/sendExpense";
    /// <summary>
    /// Five placeholders, guid, fechamod, ip, lat and lng, are filled in argument order by
    /// string.Format in ScanExpenseWrapped.
    /// </summary>
    private static string EXPENSESCANIMAGE_URI = UtilService.BASE_URL + "/expense/scanReceipt?guid={0}&fechamod={1}&ip={2}&lat={3}&lng={4}";
    private static string EXPENSEDELETE_URI = UtilService.BASE_URL + "/expense/delete";


    private async Task<bool> ScanExpenseWrapped(Expense expense)
    {
        // The method does nothing and still returns true unless there is a local image marked for
        // upload whose big version is flagged as downloaded, so a lack of image never raises an
        // error.
        if (!string.IsNullOrEmpty(expense.Imagen) && expense.UploadImage && expense.ImagenBigDownloaded)
        {
            var attachmentName = "file";
            var boundary = "T&EExpress" + Guid.NewGuid().ToString().Replace("-", "");
            string crlf = "\r\n";
            string twoHyphens = "--";
            var fileName = expense.Imagen.Substring(expense.Imagen.LastIndexOf("/") + 1);

            var ip = "";
            var remotepath = "";

            var url = string.Format(EXPENSESCANIMAGE_URI, expense.Guid, expense.Fechamod.ToString(), "", ip, remotepath);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers["X-Api-Version"] = UtilService.API_VERSION;
            request.Headers["Culture"] = App.UserSettingDetails?.Culture ?? "";
            if (!string.IsNullOrEmpty(App.UserSettingDetails.Token)) request.Headers["Authorization"] = App.UserSettingDetails.Token;

            string result = "";

            request.Method = "POST";
            request.Accept = "application/json";
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            byte[] boundaryBytes = Encoding.UTF8.GetBytes(twoHyphens + boundary + crlf);
            byte[] boundary2Bytes = Encoding.UTF8.GetBytes(twoHyphens + boundary + twoHyphens + crlf);
            // Only a file part is sent with the scan; the expense is named only by the
            // query-string values.
            byte[] fileheaderBytes = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"" + attachmentName + "\";filename=\"" + fileName + "\"" + crlf);
            byte[] crlfBytes = Encoding.UTF8.GetBytes(crlf);

            using (Stream requestStream = await request.GetRequestStreamAsync())
            {
                requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);

                requestStream.Write(fileheaderBytes, 0, fileheaderBytes.Length);
                requestStream.Write(crlfBytes, 0, crlfBytes.Length);

                using var fileStream = File.OpenRead(expense.Imagen);
                var ms = new MemoryStream();
                fileStream.CopyTo(ms);
                var filebytes = ms.ToArray();
                requestStream.Write(filebytes, 0, filebytes.Length);
                requestStream.Write(crlfBytes, 0, crlfBytes.Length);
                requestStream.Write(boundary2Bytes, 0, boundary2Bytes.Length);

                requestStream.Flush();
            }

            using HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
            result = new StreamReader(response.GetResponseStream()).ReadToEnd();
            // Status handling matches SendExpenseWrapped. Scanning is set to true, ImagenUrl is
            // replaced only by a non-empty server value, and the downloaded flags are left
            // untouched.
            if (response.StatusCode == HttpStatusCode.Accepted)
            {
                var request2 = JsonConvert.DeserializeObject<Expense>(result);
                expense.ServerIdGasto = request2.ServerIdGasto;
                expense.UploadImage = false;
                expense.Synced = true;
                expense.Scanning = true;
                if (!string.IsNullOrEmpty(request2.ImagenUrl))
                {
                    expense.ImagenUrl = request2.ImagenUrl;
                }
                await _context.UpdateItemAsync(expense);
            }
            else
            {
                var error = JsonConvert.DeserializeObject<SyncError>(result);
                throw new Exception(error.Message);
            }
        }
        return true;
    }

    public async Task<bool> DeleteExpense(Expense expense)
    {
        var uri = new Uri(UtilService.BASE_URL);
        var requestUri = EXPENSEDELETE_URI;
        var content = new StringContent(JsonConvert.SerializeObject(expense), Encoding.UTF8, "application/json");

        // The server call runs first, so if BaseRequest throws, the local row is kept; the local
        // delete happens only after the request returns.
        await BaseRequests.BaseRequest(HttpMethod.Post, uri, requestUri, content);

        await _context.DeleteItemAsync(expense);

        return true;
    }

    public async Task<MemoryStream> GetExpenseImage(string url)
    {
        using (var httpClient = new HttpClient())
        {
            // The remote stream is copied whole into memory so it can be disposed, together with
            // the HttpClient, before returning. The caller owns the returned MemoryStream.
            using var stream = await httpClient.GetStreamAsync(url);

            MemoryStream memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            return memoryStream;
        }
    }

    #endregion

}
