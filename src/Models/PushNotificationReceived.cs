/*
 * Messenger message carrying a received push notification as a string.
 */
namespace CYBERO.MobileMaui.Models
{
    public class PushNotificationReceived : CommunityToolkit.Mvvm.Messaging.Messages.ValueChangedMessage<string>
    {
        public PushNotificationReceived(string message) : base(message)
        {
        }
    }
}
