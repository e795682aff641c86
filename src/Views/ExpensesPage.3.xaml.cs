/*
 * Shows expenses through a view model that is both the page's BindingContext and a stored field,
 * and builds each expense card in code. The constructor subscribes the page to push-notification
 * messages and watches the view model's SelectionMode to add or remove one shared delete toolbar
 * item. Each card built by LoadDataTemplate sends taps and long presses to commands on the
 * collection view's BindingContext, with the card's own item as the parameter.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Shapes;
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.Resources.Translations;
using CYBERO.MobileMaui.ViewModels;

namespace CYBERO.MobileMaui.Views;

public partial class ExpensesPage : ContentPage
{
    /// <summary>
    /// Holds the same instance that is set as BindingContext, so code can use it with its concrete
    /// type.
    /// </summary>
    ExpensesViewModel viewModel;

    public ExpensesPage(ExpensesViewModel viewModel)
    {
        InitializeComponent();

        BindingContext = viewModel;
        this.viewModel = viewModel;
        // The page itself is the recipient, so each PushNotificationReceived message goes to
        // OnPushNotificationReceived for as long as the page stays registered.
        WeakReferenceMessenger.Default.Register<PushNotificationReceived>(this, OnPushNotificationReceived);

        // Deleting acts on the selected cards, so it is offered only while cards are selected.
        var deleteItem = new ToolbarItem { Text = AppTranslations.ExpensesEliminar, Command = viewModel.DeleteCommand };
        // A single deleteItem instance is created once and reused, so removing it takes out the
        // exact item that was added earlier.
        viewModel.PropertyChanged += (s, e) =>
        {
            // Changes to any other property leave the toolbar as it is.
            if (e.PropertyName != nameof(ExpensesViewModel.SelectionMode))
                return;
            // Every mode other than Multiple, such as None or Single, removes the item.
            if (viewModel.SelectionMode == SelectionMode.Multiple)
                ToolbarItems.Add(deleteItem);
            else
                ToolbarItems.Remove(deleteItem);
        };
    }

    /// <summary>
    /// Builds one expense card and is called once per item, so every view here is new for each
    /// card. The "ExpenseItem" style is looked up on the page, then in the application;
    /// "NegateBooleanConverter" must be in this page's Resources, or the lookup throws.
    /// </summary>
    public object LoadDataTemplate()
    {
        var border = new Border()
        {
            StyleId = "border",
            Padding = new Thickness(0, 0),
            VerticalOptions = LayoutOptions.Start,

            Style = (Style)FindResource("ExpenseItem"),

            StrokeShape = new RoundRectangle { CornerRadius = 15 },
            Shadow = new Shadow
            {
                Opacity = 0.1f,
            },
        };

        var touchBehavior = new TouchBehavior();
        // The command is looked up on the collection view's BindingContext and not on the card's
        // item, so the page-level commands serve every card.
        touchBehavior.SetBinding(TouchBehavior.LongPressCommandProperty, new Binding("BindingContext.LongPressCommand", source: collectionView));
        // A binding path of "." passes the whole item bound to this card as the parameter.
        touchBehavior.SetBinding(TouchBehavior.LongPressCommandParameterProperty, new Binding("."));
        touchBehavior.SetBinding(TouchBehavior.CommandProperty, new Binding("BindingContext.PressedCommand", source: collectionView));
        touchBehavior.SetBinding(TouchBehavior.CommandParameterProperty, new Binding("."));
        // Behaviors do not inherit a BindingContext on their own, so this binding gives the "."
        // parameter bindings the card's item to resolve against.
        touchBehavior.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: border));
        border.Behaviors.Add(touchBehavior);

        // The glyph label and the image below both fall in column 0 and are both 100 by 100, so
        // the image, added after it, is drawn on top of it.
        var iconLabel = new Label
        {
            FontFamily = "FaPro",
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            HeightRequest = 100,
            WidthRequest = 100,
            FontSize = 30,
            Text = "\uF543"
        };
        // A dynamic resource lets the color follow theme changes while the card is on screen.
        iconLabel.SetDynamicResource(Label.TextColorProperty, "Gray300");

        var image = new Image
        {
            Aspect = Aspect.Fill,
            HeightRequest = 100,
            WidthRequest = 100,
        };
        // Reads ImagenSmall from the item bound to the card.
        image.SetBinding(Image.SourceProperty, new Binding("ImagenSmall"));

        var manualLabel = new Label
        {
            FontAttributes = FontAttributes.None,
            FontSize = 15,
            HorizontalOptions = LayoutOptions.Center,
            LineBreakMode = LineBreakMode.TailTruncation,
            MaxLines = 1,
            Text = AppTranslations.MagicScanCompletarManualmente,
            VerticalOptions = LayoutOptions.Center,
        };
        manualLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");

        var manualFrame = new Frame
        {
            HasShadow = false,
            Margin = new Thickness(10),
            Padding = new Thickness(5, 5),
            Content = manualLabel,
        };
        manualFrame.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, "PrimaryColor");

        var syncLabel = new Label
        {
            FontFamily = "MauiKitIcons",
            VerticalOptions = LayoutOptions.End,
            VerticalTextAlignment = TextAlignment.End,
            FontSize = 16,
            Text = "\uF164",
        };
        // Through the converter, this label is shown only while the item's Synced value is false.
        syncLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Synced", BindingMode.Default, (IValueConverter)this.Resources["NegateBooleanConverter"]));
        syncLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");

        var ocrLabel = new Label
        {
            FontFamily = "MyIcons",
            VerticalOptions = LayoutOptions.End,
            VerticalTextAlignment = TextAlignment.End,
            FontSize = 16,
            Text = "\uE903",
        };
        // Shown only while the item's Scanning value is true.
        ocrLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Scanning"));
        ocrLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");

        var sourceLabel = new Label
        {
            VerticalOptions = LayoutOptions.End,
            VerticalTextAlignment = TextAlignment.End,
            FontSize = 16,
        };
        // Both the font and the glyph come from the item, so each source can use a glyph from its
        // own font.
        sourceLabel.SetBinding(Label.FontFamilyProperty, new Binding("SourceIconFont"));
        sourceLabel.SetBinding(Label.TextProperty, new Binding("SourceIcon"));
        sourceLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");

        var statusStack = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Spacing = 5,
            VerticalOptions = LayoutOptions.EndAndExpand,
            Children =
            {
                syncLabel,
                ocrLabel,
                sourceLabel,
            },
        };
        // Row 1 is the fixed 20-unit row, which keeps the status icons at the bottom; manualFrame
        // stays in the default row 0, the star row.
        Grid.SetRow(statusStack, 1);

        var detailGrid = new Grid
        {
            Padding = new Thickness(5, 8),
            HorizontalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = new GridLength(20) },
            },
            RowSpacing = 3,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Children =
            {
                manualFrame,
                statusStack,
            },
        };
        // Column 1 takes the star width that is left after the fixed 100-unit column 0, which
        // holds the glyph label and the image.
        Grid.SetColumn(detailGrid, 1);

        border.Content = new Grid
        {
            StyleId = "ExpenseGrid",
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = 100 },
                new ColumnDefinition { Width = GridLength.Star }
            },
            ColumnSpacing = 7,
            Children =
            {
                iconLabel,
                image,
                detailGrid,
            },
        };

        // The card is returned as object, and the Border's BindingContext is the item the card
        // shows.
        return border;
    }
}
