using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.ViewModel;

namespace CYBERO.MobileMaui.Views;

public partial class ExpensesPage : ContentPage
{
	private void OnPushNotificationReceived(object recipient, PushNotificationReceived message)
	{
		_ = message.Value;
		// The payload is not passed on; every notification triggers navigation.
		NavigateToPage();
	}
}
