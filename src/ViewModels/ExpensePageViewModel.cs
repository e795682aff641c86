/*
 * Backs the page that creates or edits a single expense. Shell navigation first hands a query to
 * ApplyQueryAttributes, which picks the expense, an attached photo or a no-reload flag, and
 * LoadData then fills the bound fields from that expense or from a fresh one. Save validates the
 * fields, writes the expense through DatabaseContext, navigates back, stores the chosen currency
 * as the user default, pushes the expense through ISyncHelper and broadcasts an update. The
 * loadData flag links the two entry points, so returning from the camera does not wipe unsaved
 * input.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics.CodeAnalysis;
using CYBERO.MobileMaui.Data;
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.Helpers;
using CYBERO.MobileMaui.Resources.Translations;
using CYBERO.MobileMaui.Views;
using CYBERO.MobileMaui.Messages;
using CommunityToolkit.Mvvm.Messaging;
using System.Web;

namespace CYBERO.MobileMaui.ViewModels;

public partial class ExpensePageViewModel : BaseViewModel, IQueryAttributable
{
    /// <summary>
    /// The expense being edited. It is set from the navigation query or created by LoadData, and
    /// the file branch of ApplyQueryAttributes expects it to already exist.
    /// </summary>
    private Expense currentExpense;
    private readonly DatabaseContext _context;
    private readonly ISyncHelper _syncHelper;

    [ObservableProperty]
    string image;

    [ObservableProperty]
    bool showAddPicture;

    [ObservableProperty]
    DateTime fecha;

    [ObservableProperty]
    string monto;

    /// <summary>
    /// Cleared when the page returns with a photo or a loadData key, so the next LoadData call
    /// keeps the form values instead of reloading them.
    /// </summary>
    private bool loadData = true;

    [ObservableProperty]
    List<string> monedas = new();

    [ObservableProperty]
    string selectedMoneda;

    [ObservableProperty]
    List<Tipo> tipos = new();
    [ObservableProperty]
    Tipo selectedTipo;

    [ObservableProperty]
    string observacion;

    [ObservableProperty]
    bool showForm;

    [ObservableProperty]
    bool canEditMontoFecha = true;

    public ExpensePageViewModel(DatabaseContext context, ISyncHelper syncHelper)
    {
        _context = context;
        _syncHelper = syncHelper;
        CargarMonedas();
        CargarTipos();
    }

    [RelayCommand]
    void CompletarManual()
    {
        ShowForm = true;
    }

    [RelayCommand]
    async void ViewReceipt() => await Shell.Current.GoToAsync($"{nameof(ReceiptPage)}?Receipt={Image}&reTakePhoto={ShowForm}");

    [RelayCommand]
    async void Save()
    {
        // The flag is checked and set before the first await, so a second tap cannot start another
        // save while one is running.
        if (IsBusy)
            return;

        try
        {
            IsBusy = true;

            var valid = true;

            // Checks stop at the first missing field, so only one toast is shown, and the amount
            // is checked before the observation.
            if (string.IsNullOrWhiteSpace(Monto))
            {
                App.ShowToast(AppTranslations.ExpenseCompletarMonto);
                valid = false;
            }
            else if (string.IsNullOrWhiteSpace(Observacion))
            {
                App.ShowToast(AppTranslations.ExpenseCompletarObservacion);
                valid = false;
            }

            if (valid)
            {
                currentExpense.Fecha = Fecha;
                currentExpense.IdMoneda = SelectedMoneda;
                // Parses with the current culture. An unparsable amount throws, so nothing is saved
                // and the error shows as a toast.
                currentExpense.Monto = double.Parse(Monto);
                currentExpense.Tipo = SelectedTipo.tipo;
                currentExpense.Observacion = Observacion;
                currentExpense.Synced = false;
                currentExpense.Deleted = false;
                currentExpense.Fechamod = DateTime.UtcNow.Ticks;
                currentExpense.ScanImage = false;
                currentExpense.Scanning = false;

                // An empty Guid marks an expense that was never stored. It is inserted with a new
                // Guid prefixed by the user id text; otherwise the existing row is updated.
                // DatabaseContext stamps Fechamod again on either path.
                if (string.IsNullOrEmpty(currentExpense.Guid))
                {
                    currentExpense.Guid = currentExpense.IdUsuario.ToString() + Guid.NewGuid().ToString();

                    await _context.AddItemAsync(currentExpense);
                }
                else
                {
                    await _context.UpdateItemAsync(currentExpense);
                }

                // The push below runs only after navigating back. The saved currency becomes the
                // default that LoadData offers for the next new expense.
                await Shell.Current.GoToAsync("..");

                App.UserSettingDetails.Moneda = SelectedMoneda;
                App.SavePreferenceUserSettingDetails();
                App.ShowToast(AppTranslations.ExpenseGuardaro);

                await _syncHelper.PushExpense(currentExpense);

                // Listeners receive the saved expense itself, whereas the external sync sends
                // null.
                WeakReferenceMessenger.Default.Send(new UpdateExpensesListMessage(currentExpense));
            }

        }
        catch (Exception ex)
        {
            App.ShowToast(ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    void CargarMonedas()
    {
        Monedas = new List<string> { "AED", "AFN", "ALL", "ANG", "ARS", "AUD", "AWG", "AZN", "BAM", "BBD", "BGN", "BMD", "BND", "BOB", "BRL", "BSD", "BWP", "BYR", "BZD", "CAD", "CHF", "CLP", "CNY", "COP", "CRC", "CUP", "CZK", "DKK", "DOP", "EEK", "EGP", "EUR", "FJD", "FKP", "GBP", "GGP", "GHC", "GIP", "GTQ", "GYD", "HKD", "HNL", "HRK", "HUF", "IDR", "ILS", "IMP", "INR", "IRR", "ISK", "JEP", "JMD", "JPY", "KGS", "KHR", "KPW", "KRW", "KYD", "KZT", "LAK", "LBP", "LKR", "LRD", "LTL", "LVL", "MKD", "MNT", "MUR", "MXN", "MYR", "MZN", "NAD", "NGN", "NIO", "NOK", "NPR", "NZD", "OMR", "PAB", "PEN", "PHP", "PKR", "PLN", "PYG", "QAR", "RON", "RSD", "RUB", "SAR", "SBD", "SCR", "SEK", "SGD", "SHP", "SOS", "SRD", "SVC", "SYP", "THB", "TRL", "TRY", "TTD", "TVD", "TWD", "UAH", "USD", "UYU", "UZS", "VEF", "VND", "XCD", "YER", "ZAR", "ZWD" };
        // This first code is only a starting default. LoadData replaces it with the saved
        // preference or with the expense's own currency.
        SelectedMoneda = Monedas[0];
    }

    void CargarTipos()
    {
        // The numbers are the codes stored in Expense.Tipo and matched again by LoadData.
        Tipos.Add(new Tipo { tipo = 1, descripcion = AppTranslations.ExpenseTipoEfectivo });
        Tipos.Add(new Tipo { tipo = 2, descripcion = AppTranslations.ExpenseTipoTC });
        Tipos.Add(new Tipo { tipo = 3, descripcion = AppTranslations.ExpenseTipoFondoFijo });
        SelectedTipo = Tipos[0];
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // An Expense argument means editing. The form starts hidden and the next LoadData call
        // refills every field from it.
        if (query.ContainsKey("Expense") && query["Expense"] != null)
        {
            ShowForm = false;
            currentExpense = query["Expense"] as Expense;
            loadData = true;
        }
        else if (query.ContainsKey("file") && query["file"] != null)
        {
            // The file path arrives URL-encoded. It is decoded, stored as the image and flagged
            // for upload, with both image sizes marked as already present.
            var expenseImage = HttpUtility.UrlDecode(query["file"].ToString());

            Image = expenseImage;
            currentExpense.Imagen = Image;
            currentExpense.UploadImage = true;
            currentExpense.ImagenBigDownloaded = true;
            currentExpense.ImagenSmallDownloaded = true;

            ShowAddPicture = false;
            loadData = false;
        }
        else if (query.ContainsKey("loadData") && query["loadData"] != null)
        {
            loadData = false;
        }
        else
        {
            // No recognized key means the next LoadData call builds a fresh expense.
            currentExpense = null;
            loadData = true;
        }

        // Clearing the dictionary keeps the same keys from being handled again if the query is
        // reapplied.
        if (!query.IsReadOnly)
            query.Clear();
    }

    public void LoadData()
    {
        if (!loadData)
            return;

        if (currentExpense == null)
        {
            // New expenses start with Source 1, today's date, empty text, the first payment type
            // and the saved currency if there is one.
            currentExpense = new Expense
            {
                IdUsuario = App.UserSettingDetails.IdUsuario,
                Source = 1
            };

            if (App.UserSettingDetails?.Moneda != null)
                SelectedMoneda = App.UserSettingDetails.Moneda;

            SelectedTipo = Tipos.FirstOrDefault();
            Monto = "";
            Fecha = DateTime.Today.Date;
            Observacion = "";
            ShowAddPicture = true;
            CanEditMontoFecha = true;
            ShowForm = true;
            Title = AppTranslations.ExpenseTitleNuevo;
        }
        else
        {
            // N2 follows the current culture: 1234.5 shows as 1,234.50 under en-US. double.Parse
            // in Save reads that back as 1234.5, because it accepts group separators by default.
            Monto = currentExpense.Monto.ToString("N2");
            Fecha = currentExpense.Fecha;

            ShowAddPicture = string.IsNullOrEmpty(currentExpense.Imagen);
            Image = currentExpense.Imagen;

            if (currentExpense.IdMoneda != null)
                SelectedMoneda = currentExpense.IdMoneda;

            // A Tipo outside 1 to 3 leaves SelectedTipo null.
            if (currentExpense.Tipo != 0)
                SelectedTipo = Tipos.FirstOrDefault(x => x.tipo == currentExpense.Tipo);

            Observacion = currentExpense.Observacion;

            CanEditMontoFecha = currentExpense.Source != 4 && !(currentExpense.Source == 3);
            // The Expense branch of ApplyQueryAttributes set ShowForm to false. An edited expense
            // therefore shows the form unless ShowManuallyText is set, in which case
            // CompletarManual opens it.
            ShowForm = !currentExpense.ShowManuallyText || ShowForm;
            Title = AppTranslations.ExpenseTitleModificar;
        }
    }

    public async void ShowCamera()
    {
        await Shell.Current.GoToAsync($"{nameof(CameraPage)}?IsMagicScan=false");
    }
}
