/*
 * Sends the user to the expenses list whenever a push notification arrives, by queuing a Shell
 * navigation on the page's dispatcher. Nested loaders share a base holding name scopes, parent
 * values and the page, and each subclass builds its template content through one of the page's own
 * builder methods.
 */
using Microsoft.Maui.Controls.Internals;
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Views;

public partial class ExpensesPage : ContentPage
{
	private void OnPushNotificationReceived(object recipient, PushNotificationReceived message)
	{
		// The payload is read and discarded, so every notification leads to the same navigation.
		_ = message.Value;
		NavigateToPage();
	}

	CollectionView collectionView;

	/// <summary>
	/// Brings the user to the expenses list.
	/// </summary>
	private void NavigateToPage()
	{
		// The leading "//" makes the route absolute, so it replaces the current Shell navigation
		// stack rather than pushing onto it.
		Dispatcher.Dispatch(async () => await Shell.Current.GoToAsync("//ExpensesPage"));
	}

	/// <summary>
	/// Builds the cards of the list's templates through the page's own builders.
	/// </summary>
	abstract class TemplateLoader
	{
		internal NameScope _scope0, _scope1, _scope2, _scope3, _scope4, _scope5, _scope6, _scope7, _scope8, _scope9, _scope10, _scope11, _scope12, _scope13, _scope14, _scope15, _scope16, _scope17, _scope18, _scope19, _scope20, _scope21, _scope22, _scope23, _scope24, _scope25, _scope26, _scope27, _scope28, _scope29, _scope30, _scope31, _scope32, _scope33, _scope34,
			_scope35, _scope36, _scope37, _scope38, _scope39, _scope40, _scope41, _scope42, _scope43, _scope44, _scope45, _scope46, _scope47, _scope48, _scope49, _scope50, _scope51, _scope52, _scope53, _scope54, _scope55, _scope56, _scope57, _scope58, _scope59, _scope60, _scope61, _scope62, _scope63, _scope64, _scope65, _scope66, _scope67, _scope68;
		internal object[] parentValues;
		/// <summary>
		/// Must be set before LoadDataTemplate runs, since every subclass calls through it.
		/// </summary>
		internal ExpensesPage root;

		internal abstract object LoadDataTemplate();
	}

	class ReceiptNormalTemplateLoader : TemplateLoader
	{
		internal override object LoadDataTemplate() => root.CreateExpenseItemTemplate();
	}

	class ReceiptScanningTemplateLoader : TemplateLoader
	{
		internal override object LoadDataTemplate() => root.LoadDataTemplate();
	}

	class GroupHeaderTemplateLoader : TemplateLoader
	{
		internal override object LoadDataTemplate() => root.CreateNameLabel();
	}
}
