// Stand-in for the Camera.MAUI library, which no registry serves here: only the members the app
// calls. The stand-in device has one camera when the setting CAMERA_IMAGE names an image file, and
// a photo is that file's bytes.
using System.Collections.ObjectModel;

namespace Camera.MAUI
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCameraView(this MauiAppBuilder builder) => builder;
    }

    public enum ImageFormat { JPEG, PNG }

    public class CameraInfo
    {
        public string Name { get; set; }
    }

    public class CameraView : View
    {
        public static readonly BindableProperty CameraProperty = BindableProperty.Create(nameof(Camera), typeof(CameraInfo), typeof(CameraView), null, BindingMode.TwoWay);

        public event EventHandler CamerasLoaded;

        public CameraInfo Camera { get => (CameraInfo)GetValue(CameraProperty); set => SetValue(CameraProperty, value); }
        public ObservableCollection<CameraInfo> Cameras { get; } = new();
        public int NumCamerasDetected => Cameras.Count;

        static string ImageFile => Environment.GetEnvironmentVariable("CAMERA_IMAGE");

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // The device lists its cameras once the view is on a page.
            if (Parent == null || Cameras.Count > 0) return;
            if (File.Exists(ImageFile ?? "")) Cameras.Add(new CameraInfo { Name = "Back camera" });
            Dispatcher.Dispatch(() => CamerasLoaded?.Invoke(this, EventArgs.Empty));
        }

        public Task StartCameraAsync() => Task.CompletedTask;

        public Task StopCameraAsync() => Task.CompletedTask;

        public Task<Stream> TakePhotoAsync(ImageFormat format = ImageFormat.JPEG)
            => Task.FromResult<Stream>(Camera == null ? null : new MemoryStream(File.ReadAllBytes(ImageFile)));
    }
}
