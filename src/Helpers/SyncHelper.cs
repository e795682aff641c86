/*
 * Keeps the local expense table and the server in step. Sync is the main entry. After checking for
 * a signed-in user and internet access, it registers the device id if that is pending and
 * refreshes the dashboard counts. It then pushes unsynced local rows through PushLocalExpenses,
 * pulls rows changed on the server since LastSyncCloud, merges them by ServerIdGasto and advances
 * that watermark. Afterwards it downloads receipt images or files for rows still missing them,
 * writing local paths back through downloadComprobante. PushExpense sends one row on demand, and
 * all paths share the DatabaseContext, the expense service and App.UserSettingDetails.
 */
using CYBERO.MobileMaui.Data;
using CYBERO.MobileMaui.Models;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Networking;
using CYBERO.MobileMaui.Services;
using CYBERO.MobileMaui.Messages;

namespace CYBERO.MobileMaui.Helpers
{
    public class SyncHelper : ISyncHelper
    {
        private readonly DatabaseContext _context;
        private readonly IExpenseService _expenseService;        

        public SyncHelper(
            DatabaseContext context,
            IExpenseService expenseService)
        {
            _context = context;
            _expenseService = expenseService;
        }


        /// <summary>
        /// Sends one expense right away when online; offline it returns without doing anything.
        /// Such a row reaches the server later only if its flags match the PushLocalExpenses query.
        /// All exceptions are swallowed, so callers cannot tell whether the send happened.
        /// </summary>
        public async Task PushExpense(Expense expense)
        {
            try
            {
                if(Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet){
                    return;
                }
                // Scan rows go to ScanExpense; unlike in PushLocalExpenses, a deleted scan row is
                // still routed to ScanExpense here.
                if (!expense.ScanImage)
                {
                    await _expenseService.SendExpense(expense);
                }
                else
                {
                    await _expenseService.ScanExpense(expense);
                }
            }
            catch{}
        }

        /// <summary>
        /// Pushes the user's unsynced rows; a failure stops the push and reaches the caller.
        /// </summary>
        public async Task PushLocalExpenses()
        {
                //get non synchonized
                var expensesnotSync = (await _context.GetItemsAsync<Expense>(x => x.IdUsuario == App.UserSettingDetails.IdUsuario
                                                    && ((x.Synced == false && x.ServerIdGasto > 0) || (x.ServerIdGasto == 0 && x.Deleted == false))
                                                    )).ToList();
                
                // Two kinds of rows are selected above. The first is the current user's rows that
                // the server knows and that changed locally (Synced false, ServerIdGasto above 0).
                // The second is rows never sent (ServerIdGasto 0), unless they are already
                // deleted. Example: a new unsent row is sent, a new row deleted before its first
                // send is skipped, and a server-known row deleted locally is sent.
                foreach (var expense in expensesnotSync)
                {
                    // Deleted rows always go through SendExpense, even scan rows, so a deleted
                    // scan row is never passed to ScanExpense. Rows are sent one at a time in
                    // query order.
                    if (!expense.ScanImage || expense.Deleted)
                    {
                        await _expenseService.SendExpense(expense);
                    }
                    else
                    {
                        await _expenseService.ScanExpense(expense);
                    }
                }
        }

        /// <summary>
        /// Removes the local row only.
        /// </summary>
        public async Task DeleteOfflineExpense(Expense expense)
        {
            await _context.DeleteItemAsync(expense);
        }

        /// <summary>
        /// Returns early, with no list-update message, when no user is signed in (IdUsuario 0) or
        /// there is no internet. App.UserSettingDetails must not be null here, since IdUsuario is
        /// read without a null check.
        /// </summary>
        public async Task Sync()
        {
            if (App.UserSettingDetails.IdUsuario == 0)
                return;
            if(Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet){
                return;
            }

            try
            {
                // Captured before any pull, so every row this run writes from the server is
                // stamped earlier than the run's start.
                var dateBeginSync = DateTime.UtcNow.Ticks;
                //save devideId
                if (App.UserSettingDetails.SyncDeviceId)
                {
                    // Registration errors are ignored and SyncDeviceId stays true, so the next
                    // sync tries again; the flag is cleared and saved only on a true response.
                    try
                    {
                        var response = await LoginService.RegisterDeviceId(App.UserSettingDetails.DeviceId);
                        if (response)
                        {
                            App.UserSettingDetails.SyncDeviceId = false;
                            App.SavePreferenceUserSettingDetails();
                        }
                    }
                    catch (Exception){}
                }
                //get dashboard
                try
                {
                    // The dashboard refresh is independent: a failure keeps the previous counts
                    // and does not stop the expense sync. The message carries null, so the counts
                    // travel only through App.UserSettingDetails.Dashboard.
                    var dash = await DashboardService.GetDashboardCount();
                    App.UserSettingDetails.Dashboard = dash;
                    App.SavePreferenceUserSettingDetails();
                    WeakReferenceMessenger.Default.Send(new UpdateDashboardMessage(null));
                }
                catch (Exception){}
                // Pushing comes before pulling. A push failure jumps to the catch and skips both
                // the pull and the watermark update for this run.
                await PushLocalExpenses();

                // The result is not read again.
                var expensesnotSync = (await _context.GetItemsAsync<Expense>(x => x.IdUsuario == App.UserSettingDetails.IdUsuario
                                                        && (x.Synced == false || x.ServerIdGasto == 0))).ToList();
                
                // Passes the stored watermark, which is the epoch tick value on a first sync.
                var results = await _expenseService.GetExpensesUpdated(App.UserSettingDetails.LastSyncCloud);
                // Newest Fecha first. Each server row is handled on its own, so the order only
                // decides which rows are already written when a failure stops the loop.
                var expenses = results.Expenses.OrderByDescending(x => x.Fecha).ToList();
                foreach (var expense in expenses)
                {
                    // Server rows are matched to local rows by ServerIdGasto, not by Guid; the
                    // server's own key is in ID, which is not a stored column.
                    var expenseFound = (await _context.GetItemsAsync<Expense>(x => x.ServerIdGasto == expense.ID)).FirstOrDefault();
                    if (expenseFound == null)
                    {
                        // A server deletion with no matching local row needs no action.
                        if (expense.Deleted == false)
                        {
                            // The copy is given local values: ID reset to 0, the server key moved
                            // into ServerIdGasto, the image path cleared and both download flags
                            // false. The download pass after the merge then fetches the receipt.
                            var expenseNew = expense.ShallowCopy();
                            expenseNew.ServerIdGasto = expense.ID; //Guarda la referencia del rendimiento id en la nube                            
                            expenseNew.ID = 0;
                            expenseNew.IdUsuario = App.UserSettingDetails.IdUsuario;
                            var url = "";
                            if (!String.IsNullOrEmpty(expense.ImagenUrl))
                            {
                                url = expense.ImagenUrl;
                            }
                            expenseNew.Imagen = "";
                            expenseNew.ImagenUrl = url;
                            expenseNew.ImagenBigDownloaded = false;
                            expenseNew.ImagenSmallDownloaded = false;
                            expenseNew.Synced = true;
                            // Fechamod is one tick before dateBeginSync; for example, a start
                            // value of 1000 gives 999.
                            expenseNew.Fechamod = dateBeginSync - 1;
                            // Guid is the primary key. The server's Guid is kept when present;
                            // otherwise one is built as IdUsuario followed by a new GUID, the same
                            // scheme ExpenseManager.SaveExpense uses.
                            if (String.IsNullOrEmpty(expenseNew.Guid))
                            {
                                expenseNew.Guid = (expenseNew.IdUsuario + System.Guid.NewGuid().ToString());
                            }
                            await _context.AddItemAsync(expenseNew);
                        }
                    }
                    else
                    {
                        if (expense.Deleted == false)
                        {
                            // Overwrites the local row from the server copy, keeping local image
                            // paths and a pending download only when the URL is unchanged.
                            var expenseNew = (Expense)expense.ShallowCopy();
                            expenseNew.ServerIdGasto = expense.ID;
                            expenseNew.IdUsuario = App.UserSettingDetails.IdUsuario;
                            expenseNew.ImagenBigDownloaded = expenseFound.ImagenBigDownloaded;
                            expenseNew.ImagenSmallDownloaded = expenseFound.ImagenSmallDownloaded;
                            var url = "";
                            if (!String.IsNullOrEmpty(expense.ImagenUrl))
                            {
                                url = expense.ImagenUrl;
                            }
                            // Example: a local URL ending /a.png and a server URL ending /b.png
                            // reset Imagen and both flags, so the download pass fetches b.png;
                            // equal URLs keep the local file path.
                            if (url != expenseFound.ImagenUrl)
                            {
                                expenseNew.ImagenUrl = url;
                                expenseNew.Imagen = "";
                                expenseNew.ImagenBigDownloaded = false;
                                expenseNew.ImagenSmallDownloaded = false;
                            }
                            else
                                expenseNew.Imagen = expenseFound.Imagen;

                            expenseNew.Synced = true;
                            expenseNew.Fechamod = dateBeginSync - 1;
                            // The server copy replaces the local values with Synced true,
                            // overwriting any local change to this row that is still unsynced.
                            await _context.UpdateItemAsync(expenseNew);
                        }
                        else
                        {
                            // A server deletion removes the matched local row.
                            await _context.DeleteItemAsync(expenseFound);
                        }
                    }
                }
                // The watermark advances only after every server row is merged. Any earlier
                // exception leaves it unchanged, so the next sync pulls the same range again.
                App.UserSettingDetails.LastSyncCloud = results.DateSync;
                App.SavePreferenceUserSettingDetails();
            }
            catch (Exception ex)
            {
                // invalid_token means the session could not be renewed and is not reported; every
                // other failure is sent to MsgErrorService and goes no further.
                if (ex.Message != "invalid_token")
                {
                    await MsgErrorService.SendError(new MsgError
                    {
                        section = "ServiceWrapperError",
                        message = ex.Message,
                        stackTrace = ex.StackTrace
                    });
                }
            }
            finally
            {
                // Sent on success and on failure once past the early returns, so the list
                // refreshes either way.
                WeakReferenceMessenger.Default.Send(new UpdateExpensesListMessage(null));
            }
            // Runs even after a failed sync. It selects the user's rows that are not deleted, have
            // a non-empty URL, and have at least one image flag still false.
            var expensesWithoutImg = (await _context.GetItemsAsync<Expense>(x => x.IdUsuario == App.UserSettingDetails.IdUsuario
                                                    && x.Deleted == false && x.ImagenUrl != null && x.ImagenUrl != "" && (x.ImagenBigDownloaded == false || x.ImagenSmallDownloaded == false))).ToList();
            foreach (var expense in expensesWithoutImg)
            {
                // Each download failure is ignored so one bad file does not stop the rest; the row
                // keeps its flags and is selected again on the next sync.
                try { await downloadComprobante(expense); }
                catch { }
            }
        }

        /// <summary>
        /// Saves a receipt locally and records the path and flags on the row. Example: a URL ending
        /// /abc-1.png gives fileName abc-1.png and extension .png. A name without a dot makes
        /// Substring throw, and Sync's catch absorbs that. Extensions are compared
        /// case-sensitively, so .JPG takes the file branch. Returns 0 whenever it completes.
        /// </summary>
        private async Task<int> downloadComprobante(Expense expense)
        {
            string downloadUrlDecodeedFixed = expense.ImagenUrl;
            string fileName = downloadUrlDecodeedFixed.Substring(downloadUrlDecodeedFixed.LastIndexOf("/") + 1);
            string extension = fileName.Substring(fileName.LastIndexOf("."));
            if (extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".gif")
            {
                // When the big image is already marked downloaded, nothing is fetched, but the row
                // is still written back below.
                if (!expense.ImagenBigDownloaded)
                {
                    expense.Imagen = await downloadImagen(fileName, fileName, 720, 960, 70);
                    expense.ImagenBigDownloaded = true;
                    // abc-1.png becomes abc-1_s.png. After downloadImagen drops the hyphens it is
                    // stored as abc1_s.png, the same path ImagenSmall derives from the Imagen path
                    // ending abc1.png. Only the flag is kept from this call; the returned path is
                    // discarded.
                    string fileNameSmall = fileName.Replace(extension, "_s" + extension);
                    await downloadImagen(fileName, fileNameSmall, 100, 133, 100);
                    expense.ImagenSmallDownloaded = true;
                }
            }
            else
            {
                // Receipts that are not images are stored whole from their original URL, and both
                // flags are set at once.
                expense.Imagen = await downloadFile(fileName, downloadUrlDecodeedFixed);
                expense.ImagenBigDownloaded = true;
                expense.ImagenSmallDownloaded = true;
            }
            await _context.UpdateItemAsync(expense);
            return 0;
        }

        /// <summary>
        /// Fetches a resized image and writes it under AppDataDirectory. The server path is
        /// fileName/height/width/resolution/blob.jpg, so width 720, height 960 and resolution 70
        /// request a path ending /960/720/70/blob.jpg. Hyphens are removed from the local name, and
        /// the full local path is returned.
        /// </summary>
        private async Task<string> downloadImagen(string fileName, string fileNameMobile, int width, int height, int resolution)
        {
            using var stream = await _expenseService.GetExpenseImage(Services.UtilService.APP_URL + "/comprobantes/" + fileName + "/" + height + "/" + width + "/" + resolution + "/blob.jpg");

            var folder = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
            var newFilePath = folder + "/" + fileNameMobile.Replace("-", "");

            // Create truncates, so a shorter file leaves no old bytes at the end.
            using (var outputStream = System.IO.File.Create(newFilePath))
            {
                // Rewinds to the start before copying, which requires a seekable stream.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                await stream.CopyToAsync(outputStream);
                return newFilePath;
            }
        }

        /// <summary>
        /// Works like downloadImagen but fetches url unchanged and keeps the original file name and
        /// extension.
        /// </summary>
        private async Task<string> downloadFile(string fileName, string url)
        {
            using var stream = await _expenseService.GetExpenseImage(url);

            string folder = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
            var newFilePath = folder + "/" + fileName.Replace("-", "");

            using (var outputStream = System.IO.File.Create(newFilePath))
            {
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                await stream.CopyToAsync(outputStream);
                return newFilePath;
            }
        }
    }
}
