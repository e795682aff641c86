/*
 * Runs the receipt camera. Navigation says whether the shot is for MagicScan, which shows the help
 * button and opens the help automatically once. TakePhoto saves a JPEG plus a thumbnail copy in
 * app data and stops the camera. A plain shot returns its path to the previous page, while a
 * MagicScan shot is stored as a new expense; then the page closes and the expense is pushed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Camera.MAUI;
using CYBERO.MobileMaui.Controls.Popups;
using CYBERO.MobileMaui.Data;
using CYBERO.MobileMaui.Helpers;
using CYBERO.MobileMaui.Messages;
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.Views;

namespace CYBERO.MobileMaui.ViewModels;

/// <summary>
/// Takes a receipt photo: for an expense it returns the file to the form; for MagicScan it becomes
/// a scanning expense of its own.
/// </summary>
public partial class CameraPageViewModel : BaseViewModel, IQueryAttributable
{
    private readonly DatabaseContext _context;
    private readonly ISyncHelper _syncHelper;

    /// <summary>
    /// Set by the page; ShowCamera and TakePhoto call it directly.
    /// </summary>
    public CameraView cameraView;

    /// <summary>
    /// The selected camera; TakePhoto does nothing while it is null.
    /// </summary>
    [ObservableProperty]
    CameraInfo camerav;

    [ObservableProperty]
    bool showHelpButton;

    bool isMagicScan;

    public CameraPageViewModel(DatabaseContext context, ISyncHelper syncHelper)
    {
        _context = context;
        _syncHelper = syncHelper;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (!query.ContainsKey("IsMagicScan"))
            return;
        // bool.Parse throws unless the text is true or false.
        isMagicScan = bool.Parse(query["IsMagicScan"].ToString());
        ShowHelpButton = isMagicScan;
        // The help opens by itself the first time MagicScan is used.
        if (isMagicScan && !App.UserSettingDetails.ShowMagicScanHelpFirstTime)
        {
            // Saved before the help opens, so later visits do not open it again.
            App.UserSettingDetails.ShowMagicScanHelpFirstTime = true;
            App.SavePreferenceUserSettingDetails();
            Application.Current.Dispatcher.Dispatch(async () => await Help());
        }
    }

    public async void ShowCamera()
    {
        await cameraView.StartCameraAsync();
    }

    /// <summary>
    /// Goes back without a photo; the form underneath keeps what was typed.
    /// </summary>
    [RelayCommand]
    async Task Close() => await Shell.Current.GoToAsync("..?loadData=false");

    [RelayCommand]
    async Task Help() => await PopupAction.DisplayPopup(new MagicScanHelpPopup());

    [RelayCommand]
    async Task TakePhoto()
    {
        // Ignores taps while a capture is already running.
        if (IsBusy || Camerav == null)
            return;
        try
        {
            IsBusy = true;
            using var photo = await cameraView.TakePhotoAsync(Camera.MAUI.ImageFormat.JPEG);
            var path = Path.Combine(FileSystem.AppDataDirectory, System.Guid.NewGuid().ToString("N") + ".jpg");
            using (var file = File.Create(path))
                await photo.CopyToAsync(file);
            // The list cards show the thumbnail beside the photo (Expense.ImagenSmall's "_s" rule).
            File.Copy(path, path.Replace(".jpg", "_s.jpg"));
            await cameraView.StopCameraAsync();

            if (!isMagicScan)
            {
                await Shell.Current.GoToAsync($"..?file={Uri.EscapeDataString(path)}");
                return;
            }

            // The Guid puts the user id before a new GUID. The local file counts as downloaded,
            // and UploadImage and ScanImage mark it for upload and scanning.
            var expense = new Expense
            {
                Guid = App.UserSettingDetails.IdUsuario + System.Guid.NewGuid().ToString(),
                IdUsuario = App.UserSettingDetails.IdUsuario,
                Source = 1,
                Fecha = DateTime.Today,
                IdMoneda = App.UserSettingDetails.Moneda,
                Observacion = "",
                Imagen = path,
                UploadImage = true,
                ImagenBigDownloaded = true,
                ImagenSmallDownloaded = true,
                ScanImage = true
            };
            await _context.AddItemAsync(expense);
            await Shell.Current.GoToAsync("..");
            // Announced before the push so the new card shows at once; the second message reloads
            // it from the database after the push.
            WeakReferenceMessenger.Default.Send(new UpdateExpensesListMessage(expense));
            await _syncHelper.PushExpense(expense);
            WeakReferenceMessenger.Default.Send(new UpdateExpensesListMessage(expense));
        }
        finally
        {
            // Reset in finally so a failed capture does not keep blocking new taps.
            IsBusy = false;
        }
    }
}
