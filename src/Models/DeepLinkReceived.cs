/*
 * Messenger message carrying a received deep link as a string.
 */
namespace CYBERO.MobileMaui.Models
{
    public class DeepLinkReceived : CommunityToolkit.Mvvm.Messaging.Messages.ValueChangedMessage<string>
    {
        public DeepLinkReceived(string message) : base(message)
        {
        }
    }
}
