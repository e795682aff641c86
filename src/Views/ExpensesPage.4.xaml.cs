using CYBERO.MobileMaui.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace CYBERO.MobileMaui.Views;

/// <summary>
/// Expenses page for managing receipts and expenses.
/// </summary>
public partial class ExpensesPage : ContentPage
{
    /// <summary>
    /// Before layout, Height is -1, so this returns -0.8.
    /// </summary>
    private async Task<double> GetSheetHeightAsync()
    {
        // Get the window height
        var windowHeight = this.Height;
        
        // Make the sheet height dynamic at 80% of parent height
        var sheetHeight = windowHeight * 0.8;
        
        return sheetHeight;
    }

    private Label CreateNameLabel()
    {
        var label = new Label
        {
            Margin = new Thickness(5, 0, 0, 0)
        };
        label.SetBinding(Label.TextProperty, "Name");

        // Page resources take precedence over application resources; without any "Headline" entry
        // the label keeps its default style.
        if (Resources.TryGetValue("Headline", out var style)
            || (Application.Current?.Resources.TryGetValue("Headline", out style) ?? false))
        {
            label.Style = (Style)style;
        }

        // A local value outranks the style, so names stay bold whatever "Headline" sets.
        label.FontAttributes = FontAttributes.Bold;
        return label;
    }
}
