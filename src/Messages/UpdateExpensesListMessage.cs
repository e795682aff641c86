/*
 * Messenger message signalling that the expense list changed; Sync sends it with a null Expense.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Messages
{
    public class UpdateExpensesListMessage : ValueChangedMessage<Expense>
    {
        public UpdateExpensesListMessage(Expense value) : base(value)
        {
        }
    }
}
