/*
 * Scales its content with a pinch: a start records the current scale and anchors at the pinch
 * origin, then each running update multiplies it.
 */
namespace CYBERO.MobileMaui.Utils;

/// <summary>
/// Zooms its content by pinching, around the pinch origin, from 1x up.
/// </summary>
public class PinchZoom : ContentView
{
    double startScale = 1;

    public PinchZoom()
    {
        var pinch = new PinchGestureRecognizer();
        pinch.PinchUpdated += OnPinchUpdated;
        GestureRecognizers.Add(pinch);
    }

    void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
    {
        if (Content == null) return;
        if (e.Status == GestureStatus.Started)
        {
            startScale = Content.Scale;
            Content.AnchorX = e.ScaleOrigin.X;
            Content.AnchorY = e.ScaleOrigin.Y;
        }
        else if (e.Status == GestureStatus.Running)
        {
            // Each update multiplies in, so 1.5 then 1.2 gives 1.8; anything under 1 clamps to 1.
            startScale = Math.Max(1, startScale * e.Scale);
            Content.Scale = startScale;
        }
    }
}
