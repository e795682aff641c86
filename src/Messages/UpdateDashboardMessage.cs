/*
 * Messenger message signalling that dashboard counts changed; Sync sends it with a null value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Messages
{
    public class UpdateDashboardMessage : ValueChangedMessage<Dashboard>
    {
        public UpdateDashboardMessage(Dashboard value) : base(value)
        {
        }
    }
}
