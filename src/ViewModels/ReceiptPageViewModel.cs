using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYBERO.MobileMaui.Resources.Translations;

namespace CYBERO.MobileMaui.ViewModels;

/// <summary>
/// Shows a receipt: an image with zoom, or any other file in a web view.
/// </summary>
public partial class ReceiptPageViewModel : BaseViewModel, IQueryAttributable
{
    [ObservableProperty]
    string image;

    [ObservableProperty]
    bool isImage;

    [ObservableProperty]
    string urlSource;

    bool reTakePhoto;

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (!query.ContainsKey("Receipt"))
            return;
        var receipt = query["Receipt"].ToString();
        reTakePhoto = query.ContainsKey("reTakePhoto") && bool.Parse(query["reTakePhoto"].ToString());
        var extension = Path.GetExtension(receipt.Split('?')[0]).ToLowerInvariant();
        IsImage = extension is ".jpg" or ".jpeg" or ".png" or ".gif";
        Image = IsImage ? receipt : null;
        UrlSource = IsImage ? null : receipt;
    }

    /// <summary>
    /// With reTakePhoto the page offers to take the photo again.
    /// </summary>
    public Task Initialize(IList<ToolbarItem> toolbarItems)
    {
        toolbarItems.Clear();
        if (reTakePhoto)
            toolbarItems.Add(new ToolbarItem { Text = AppTranslations.ReceiptTomarFoto, Command = new AsyncRelayCommand(() => Shell.Current.GoToAsync("../CameraPage?IsMagicScan=false")) });
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns without reloading the form underneath.
    /// </summary>
    [RelayCommand]
    public async Task Back() => await Shell.Current.GoToAsync("..?loadData=false");
}
