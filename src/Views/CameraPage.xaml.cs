/*
 * Hands the camera control to the view model at construction; when cameras load, it selects the
 * first detected camera after a short delay, then asks the view model to show it.
 */
using System.Linq;

namespace CYBERO.MobileMaui.Views;

public partial class CameraPage : ContentPage
{
    ViewModels.CameraPageViewModel VM;
    public CameraPage(ViewModels.CameraPageViewModel viewModel)
    {
		InitializeComponent();

        BindingContext = VM = viewModel;
        VM.cameraView = cameraView;
    }

    private async void cameraView_CamerasLoaded(object sender, EventArgs e)
    {
        if (cameraView.NumCamerasDetected > 0)
        {
            await Task.Delay(100);
            cameraView.Camera = cameraView.Cameras.First();
            VM.ShowCamera();
        }
    }
}
