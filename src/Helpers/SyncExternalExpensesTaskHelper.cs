/*
 * Downloads external expenses for the signed-in user and merges them into the locally cached
 * expenses. GetExternal and ForceSync both run SyncActividades, which needs a logged-in user and
 * internet, takes a cached task of type 2 to build the request URI, and calls Sync only while the
 * user's SyncGastosExternos setting is false. Sync matches the response against local Source 3
 * expenses by Guid, writes new, changed and removed rows as one batch, pushes local expenses and
 * broadcasts a list refresh. HttpResponse reports the outcome of the last run as a status code.
 */
using CYBERO.MobileMaui.Models.ResponseModel;
using CYBERO.MobileMaui.Services;
using Microsoft.Extensions.Logging;
using CYBERO.MobileMaui.Models;
using Expense = CYBERO.MobileMaui.Models.Expense;
using Tarea = CYBERO.MobileMaui.Models.Tarea;
using System.Text.Json;
using CYBERO.MobileMaui.Services.API;
using CommunityToolkit.Mvvm.Messaging;
using CYBERO.MobileMaui.Messages;

namespace CYBERO.MobileMaui.Helpers;

public class SyncExternalExpensesTaskHelper : ISyncExternalExpensesTaskHelper
{
    private readonly ILogger<SyncExternalExpensesTaskHelper> _logger;
    private readonly IRequestProvider _requestProvider;
    private readonly IDataProvider _cacheContext;
    /// <summary>
    /// Reads go through _cacheContext, while the merged batch is written through this second
    /// provider.
    /// </summary>
    private readonly IDataProvider _cacheContextspSync;
    private readonly ISyncHelper _syncHelper;
    private readonly AuthService _authService;
    /// <summary>
    /// Starts at 200. A run sets 200 or 500 from the API reply, or 400 on an exception or when
    /// offline with no cached tasks. It stays unchanged when the user is offline or logged out and
    /// tasks are cached.
    /// </summary>
    public int HttpResponse { get; set; } = 200;

    public SyncExternalExpensesTaskHelper(ILogger<SyncExternalExpensesTaskHelper> logger, IRequestProvider requestProvider, IDataProvider cacheContext, IDataProvider cacheContextspSync, ISyncHelper syncHelper, AuthService authService)
    {
        _logger = logger;
        _requestProvider = requestProvider;
        _cacheContext = cacheContext;
        _cacheContextspSync = cacheContextspSync;
        _syncHelper = syncHelper;
        _authService = authService;
    }

    public async Task GetExternal()
    {
        _logger.LogInformation($"Ejecución por primera vez. fecha hora: {DateTime.Now}");
        await SyncActividades();
    }

    private async Task SyncActividades()
    {
        try
        {
            if (await _authService.IsUserLogin() && App.IsConnectedToInternet())
            {
                var catalogGroup = (await _cacheContext.GetLocalValue<List<Tarea>>())
                    .Where(x => x.Id_TipoTarea.Equals(2) && x.VistaPrincipalEtapa.Equals(1))
                    .ToList();

                if (catalogGroup.Any())
                {
                    // Only the first matching task's Id goes into the URI, together with the user
                    // id.
                    var uri = new Uri(String.Format(Constants.GetGastosExternos, catalogGroup.Select(x => x.Id).First(), App.UserSettingDetails.IdUsuario));

                    var data = await _requestProvider.GetAsync<List<ExpenseExternal>, HttpResponse<List<ExpenseExternal>>>(uri, hideToastMessage: true);

                    // A null reply counts as 500, and so does a 401, which is recorded here before
                    // the sign-out below.
                    HttpResponse = data?.HttpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK ? 200 : 500;

                    if (data is not null)
                    {
                        if (data.HttpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            _logger.LogError("Se cerró sesión porque el usuario no tiene acceso a la plataforma");
                            await _authService.SignoutUser();
                            return;
                        }
                        else if (data.HttpResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            data.Data.ForEach(x =>
                            {
                                // Dates are normalized to UTC before Sync turns the items into
                                // Expense rows.
                                x.Fecha = x.Fecha.ToUniversalTime();
                                x.ApplyChanges();
                            });

                            //Solo entra a agregar el listado completo de la tabla "ExpenseExternal" a la tabla "Expense" la primera vez
                            //Luego solo se harán comparaciones tomando en cuenta que lo nuevo viene desde el API
                            if (App.UserSettingDetails.SyncGastosExternos == false)
                            {
                                await Sync(data.Data);
                            }
                        }
                    }
                }
            }
            else
            {
                // Reached when the user is logged out or offline. Only an empty task cache counts
                // as an error, because the online path needs a cached task to build its URI.
                if ((await _cacheContext.GetLocalValue<List<Tarea>>()).Count() == 0)
                {
                    _logger.LogError($"ERROR EN SYNC CAT CONSTRUCTORAS.");
                    HttpResponse = 400;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"ERROR EN SyncCatConstructoras." + ex.Message);
            HttpResponse = 400;
        }
    }

    public async Task ForceSync()
    {
        await GetExternal();
    }

    public async Task Sync(List<ExpenseExternal> externalExpenses)
    {
        var expenses = (await _cacheContext.GetLocalValue<List<Expense>>()).AsQueryable();
        List<Expense> newExpenses = new List<Expense>();
        List<Expense> updateExpenses = new List<Expense>();

        //Tomar para la comparación solo el user actual
        if (App.UserSettingDetails?.IdUsuario is not null)
        {
            // Each external item is stamped with the current user id before matching, so the
            // lookup below compares against the signed-in user only.
            externalExpenses.ForEach(externalExpense =>
            {
                externalExpense.IdUsuario = App.UserSettingDetails.IdUsuario;
                var expense = expenses.Where(x => x.IdUsuario == externalExpense.IdUsuario && x.Source == 3 && x.Guid == externalExpense.Guid).FirstOrDefault();

                if (expense == null)
                {
                    //Se agrega como nuevo
                    newExpenses.Add(externalExpense.ToExpense());
                }
                else
                {
                    // A deletion from the API takes effect only when its Fechamod equals the local
                    // row's; otherwise the local row is left as it is. Rows with Status 1 go
                    // through DeleteOfflineExpense instead of the batch.
                    if (externalExpense.Deleted == true && expense.Fechamod == externalExpense.Fechamod)
                    {
                        if (expense.Status == 1)
                        {
                            _syncHelper.DeleteOfflineExpense(expense);
                        }
                        else
                        {
                            //Se actualiza Guid para que no vuelva a descargarse
                            updateExpenses.Add(externalExpense.ToExpense());
                        }

                    }
                    else if (externalExpense.Deleted == false)
                    {
                        // Only the amount, currency and descriptive fields are copied onto the
                        // existing local entity, so its own Fechamod and Status are kept.
                        expense.Monto = externalExpense.Total;
                        expense.IdMoneda = externalExpense.IdMonedaOrigen;
                        expense.Observacion = externalExpense.Observacion;
                        expense.URLOrigen = externalExpense.URLOrigen;
                        expense.Titulo = externalExpense.Titulo;
                        expense.NombreOrigen = externalExpense.NombreOrigen;

                        updateExpenses.Add(expense);
                    }
                }
            });

            // Local Source 3 rows whose Guid is absent from the response are soft-deleted, and
            // unlike the match above, this does not filter by user. Example: response {A, B} and
            // local {A, C} give A updated, B new and C marked Deleted. Rows queued for update
            // matched a response Guid, so none of them also lands here.
            List<Expense> deleteExpenses = expenses.Where(x => !externalExpenses.Select(y => y.Guid).Contains(x.Guid) && x.Source == 3).ToList();
            deleteExpenses.ForEach(x => x.Deleted = true);

            // Nothing is written, pushed or broadcast when all three lists are empty. The message
            // carries null rather than one expense.
            if (newExpenses.Count > 0 || updateExpenses.Count > 0 || deleteExpenses.Count > 0)
            {
                await _cacheContextspSync.CreateExternalExpensesBatch(newExpenses.Union(updateExpenses).Union(deleteExpenses).ToList(), App.UserSettingDetails.IdUsuario);
                await _syncHelper.PushLocalExpenses();
                WeakReferenceMessenger.Default.Send(new UpdateExpensesListMessage(null));
            }
        }
    }
}
