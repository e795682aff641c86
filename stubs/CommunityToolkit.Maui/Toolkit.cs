// Stand-in for the CommunityToolkit.Maui library, which no registry serves here: only the members
// the app calls. A toast and the status bar have no screen on the headless stand-in device, so
// they are written to the console, which is that device's screen.
using Microsoft.Maui.Graphics;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Returns the builder unchanged, while the toolkit's method registers its handlers and
        /// services.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public enum StatusBarStyle { Default, LightContent, DarkContent }
}

namespace CommunityToolkit.Maui.Core.Platform
{
    public static class StatusBar
    {
        public static void SetStyle(StatusBarStyle style) => Console.WriteLine($"[status bar] style {style}");

        public static void SetColor(Color color) => Console.WriteLine($"[status bar] color {color.ToArgbHex()}");
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast
    {
        public string Text { get; private set; }

        /// <summary>
        /// Drops the duration and text size, which the toolkit's toast honours.
        /// </summary>
        public static Toast Make(string message, Core.ToastDuration duration = Core.ToastDuration.Short, double textSize = 14)
            => new Toast { Text = message };

        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine($"[toast] {Text}");
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    using System.Windows.Input;

    /// <summary>
    /// Carries the tap and long-press commands of a view; the device raises them.
    /// </summary>
    public class TouchBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TouchBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TouchBehavior));
        public static readonly BindableProperty LongPressCommandProperty = BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand), typeof(TouchBehavior));
        public static readonly BindableProperty LongPressCommandParameterProperty = BindableProperty.Create(nameof(LongPressCommandParameter), typeof(object), typeof(TouchBehavior));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ICommand LongPressCommand { get => (ICommand)GetValue(LongPressCommandProperty); set => SetValue(LongPressCommandProperty, value); }
        public object LongPressCommandParameter { get => GetValue(LongPressCommandParameterProperty); set => SetValue(LongPressCommandParameterProperty, value); }
        /// <summary>
        /// The pressed scale, duration and easing are only stored here. Unlike the toolkit's
        /// behavior, nothing here handles touches or runs the commands.
        /// </summary>
        public double PressedScale { get; set; } = 1;
        public int PressedAnimationDuration { get; set; }
        public Easing PressedAnimationEasing { get; set; }
    }
}
