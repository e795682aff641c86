/*
 * Builds, in code, the card that shows one expense and finds the styles and converters it needs in
 * resource dictionaries. CreateExpenseItemTemplate puts a two-column grid inside a rounded Border.
 * A fixed left column holds a glyph label under the bound image, and a star column holds a
 * three-row grid with the note, the amount and two status icons. Text and visibility come from
 * bindings on the card's own binding context. Taps and long presses are sent to commands on the
 * binding context of collectionView. FindResource runs while the card is being built, so a key
 * that is missing at that point leaves the style unset or the binding without a converter.
 */
#pragma warning disable
#nullable enable
using global::System;
using global::Microsoft.Maui;
using global::Microsoft.Maui.Controls;
using global::Microsoft.Maui.Controls.Internals;
using global::Microsoft.Maui.Controls.Shapes;
using global::CommunityToolkit.Maui.Behaviors;
namespace CYBERO.MobileMaui.Views;
/// <summary>
/// Class ExpensesPage.
/// </summary>
public partial class ExpensesPage : global::Microsoft.Maui.Controls.ContentPage
{
    /// <summary>
    /// Builds the card shown for each expense in the list.
    /// </summary>
    private global::Microsoft.Maui.Controls.Border CreateExpenseItemTemplate()
    {
        var border = new global::Microsoft.Maui.Controls.Border();
        // Each card gets its own NameScope, so the names "border" and "ExpenseGrid" can be
        // registered again for every item without clashing with the cards built for other items.
        var nameScope = new NameScope();
        NameScope.SetNameScope(border, nameScope);
        ((INameScope)nameScope).RegisterName("border", border);
        // StyleId is only filled in when nothing has set it yet, so any value already there is
        // kept.
        if (border.StyleId == null) border.StyleId = "border";
        var ExpenseGrid = new global::Microsoft.Maui.Controls.Grid();
        ((INameScope)nameScope).RegisterName("ExpenseGrid", ExpenseGrid);
        if (ExpenseGrid.StyleId == null) ExpenseGrid.StyleId = "ExpenseGrid";
        border.SetValue(Border.PaddingProperty, new global::Microsoft.Maui.Thickness(0.000000, 0.000000));
        border.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Start);
        // In MAUI, values set directly on the element take precedence over style setters, so the
        // padding and vertical options above stay in place even if the "ExpenseItem" style also
        // sets them.
        border.Style = (global::Microsoft.Maui.Controls.Style?)FindResource("ExpenseItem");
        border.SetValue(Border.StrokeShapeProperty, new global::Microsoft.Maui.Controls.Shapes.RoundRectangle
        {
            CornerRadius = new global::Microsoft.Maui.CornerRadius(15.000000),
        }
        );
        border.SetValue(VisualElement.ShadowProperty, new global::Microsoft.Maui.Controls.Shadow
        {
            Opacity = 0.1f,
        }
        );
        var touchBehavior = new global::CommunityToolkit.Maui.Behaviors.TouchBehavior();
        // The command path is resolved against collectionView rather than the card, because the
        // card's binding context is the expense item. The lookup has to reach the list's context
        // to find LongPressCommand and PressedCommand.
        touchBehavior.SetBinding(TouchBehavior.LongPressCommandProperty, new Binding("BindingContext.LongPressCommand", source: collectionView));
        // The "." binding passes the whole expense item as the command parameter, so the command
        // knows which card was pressed.
        touchBehavior.SetBinding(TouchBehavior.LongPressCommandParameterProperty, new Binding("."));
        touchBehavior.SetBinding(TouchBehavior.CommandProperty, new Binding("BindingContext.PressedCommand", source: collectionView));
        touchBehavior.SetBinding(TouchBehavior.CommandParameterProperty, new Binding("."));
        // The behavior's context is tied to the border's, so the "." parameter bindings above
        // resolve to the same item that the card displays.
        touchBehavior.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: border));
        border.Behaviors.Add(touchBehavior);
        ExpenseGrid.SetValue(Grid.ColumnDefinitionsProperty, new global::Microsoft.Maui.Controls.ColumnDefinitionCollection
        {
            new global::Microsoft.Maui.Controls.ColumnDefinition
            {
                // The 100-unit column matches the 100x100 size requested by the glyph label and
                // the image. The star column takes whatever is left: on a 360-wide card that is
                // 360 - 100 - 7 spacing = 253.
                Width = new global::Microsoft.Maui.GridLength(100.000000, global::Microsoft.Maui.GridUnitType.Absolute),
            }
            ,
            new global::Microsoft.Maui.Controls.ColumnDefinition
            {
                Width = new global::Microsoft.Maui.GridLength(1.000000, global::Microsoft.Maui.GridUnitType.Star),
            }
            ,
        }
        );
        ExpenseGrid.SetValue(Grid.ColumnSpacingProperty, 7.000000);
        // No Grid.Row or Grid.Column is set on this label or on the image, so both sit in cell 0,0
        // and overlap. The image is added later and draws on top, so the glyph shows through only
        // where the image leaves the cell uncovered.
        var label = new global::Microsoft.Maui.Controls.Label();
        label.SetValue(Label.FontFamilyProperty, "FaPro");
        label.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
        label.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
        label.SetValue(Label.HorizontalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
        label.SetValue(Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
        label.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, 100.000000);
        label.SetValue(global::Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, 100.000000);
        label.SetValue(Label.FontSizeProperty, 30.000000);
        label.SetValue(Label.TextProperty, "\uF543");
        label.SetDynamicResource(Label.TextColorProperty, "Gray300");
        ExpenseGrid.Children.Add(label);
        var image = new global::Microsoft.Maui.Controls.Image();
        // Aspect.Fill stretches the picture to exactly 100x100 and ignores its aspect ratio, so
        // non-square images get distorted rather than cropped.
        image.SetValue(Image.AspectProperty, global::Microsoft.Maui.Aspect.Fill);
        image.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, 100.000000);
        image.SetBinding(Image.SourceProperty, new Binding("ImagenSmall"));
        image.SetValue(global::Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, 100.000000);
        ExpenseGrid.Children.Add(image);
        var grid = new global::Microsoft.Maui.Controls.Grid
        {
            // This Thickness gives 5 units left and right and 8 units top and bottom.
            Padding = new global::Microsoft.Maui.Thickness(5.000000, 8.000000),
        }
        ;
        grid.SetValue(Grid.ColumnProperty, 1);
        grid.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Fill);
        // The two star rows split whatever height remains after the fixed 20-unit row and the two
        // 3-unit gaps. A grid 100 tall loses 16 to padding, leaving 84; 84 - 20 - 6 = 58, so each
        // star row gets 29.
        grid.SetValue(Grid.RowDefinitionsProperty, new global::Microsoft.Maui.Controls.RowDefinitionCollection
        {
            new global::Microsoft.Maui.Controls.RowDefinition
            {
                Height = new global::Microsoft.Maui.GridLength(1.000000, global::Microsoft.Maui.GridUnitType.Star),
            }
            ,
            new global::Microsoft.Maui.Controls.RowDefinition
            {
                Height = new global::Microsoft.Maui.GridLength(1.000000, global::Microsoft.Maui.GridUnitType.Star),
            }
            ,
            new global::Microsoft.Maui.Controls.RowDefinition
            {
                Height = new global::Microsoft.Maui.GridLength(20.000000, global::Microsoft.Maui.GridUnitType.Absolute),
            }
            ,
        }
        );
        grid.SetValue(Grid.RowSpacingProperty, 3.000000);
        grid.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
        var label_1 = new global::Microsoft.Maui.Controls.Label();
        label_1.SetValue(Label.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.None);
        label_1.SetValue(Label.FontSizeProperty, 15.000000);
        label_1.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Start);
        // Tail truncation together with a one-line maximum keeps a long note from growing the
        // first row.
        label_1.SetValue(Label.LineBreakModeProperty, global::Microsoft.Maui.LineBreakMode.TailTruncation);
        label_1.SetValue(Label.MaxLinesProperty, 1);
        label_1.SetBinding(Label.TextProperty, new Binding("Observacion"));
        label_1.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
        grid.Children.Add(label_1);
        var stackLayout = new global::Microsoft.Maui.Controls.StackLayout
        {
            Orientation = global::Microsoft.Maui.Controls.StackOrientation.Horizontal,
        }
        ;
        stackLayout.SetValue(Grid.RowProperty, 1);
        // EndAndExpand on both this stack and the label inside it pushes the amount to the right
        // edge of the second row.
        stackLayout.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.EndAndExpand);
        stackLayout.SetValue(global::Microsoft.Maui.Controls.StackLayout.SpacingProperty, 5.000000);
        var label_2 = new global::Microsoft.Maui.Controls.Label();
        label_2.SetValue(Label.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
        label_2.SetValue(Label.FontFamilyProperty, "SecondMediumFontFamily");
        label_2.SetValue(Label.FontSizeProperty, 16.000000);
        label_2.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.EndAndExpand);
        label_2.SetBinding(Label.TextProperty, new Binding("MontoMoneda"));
        label_2.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
        stackLayout.Children.Add(label_2);
        grid.Children.Add(stackLayout);
        var stackLayout_1 = new global::Microsoft.Maui.Controls.StackLayout
        {
            Orientation = global::Microsoft.Maui.Controls.StackOrientation.Horizontal,
        }
        ;
        stackLayout_1.SetValue(Grid.RowProperty, 2);
        stackLayout_1.SetValue(global::Microsoft.Maui.Controls.StackLayout.OrientationProperty, global::Microsoft.Maui.Controls.StackOrientation.Horizontal);
        stackLayout_1.SetValue(global::Microsoft.Maui.Controls.StackLayout.SpacingProperty, 5.000000);
        stackLayout_1.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.EndAndExpand);
        var label_3 = new global::Microsoft.Maui.Controls.Label();
        label_3.SetValue(Label.FontFamilyProperty, "MauiKitIcons");
        label_3.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.End);
        label_3.SetValue(Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.End);
        label_3.SetValue(Label.FontSizeProperty, 16.000000);
        // NegateBooleanConverter makes this icon visible only while Synced is false. If the
        // converter cannot be found, the binding runs without it and the icon shows when Synced is
        // true instead.
        label_3.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, new Binding("Synced", converter: (global::Microsoft.Maui.Controls.IValueConverter?)FindResource("NegateBooleanConverter")));
        label_3.SetValue(Label.TextProperty, "\uF164");
        label_3.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
        stackLayout_1.Children.Add(label_3);
        var label_4 = new global::Microsoft.Maui.Controls.Label();
        // The font family is bound per item, so the SourceIcon text is drawn with whatever font
        // the item names in SourceIconFont.
        label_4.SetBinding(Label.FontFamilyProperty, new Binding("SourceIconFont"));
        label_4.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.End);
        label_4.SetValue(Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.End);
        label_4.SetValue(Label.FontSizeProperty, 16.000000);
        label_4.SetBinding(Label.TextProperty, new Binding("SourceIcon"));
        label_4.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
        stackLayout_1.Children.Add(label_4);
        grid.Children.Add(stackLayout_1);
        ExpenseGrid.Children.Add(grid);
        // The grid becomes the border's content only after all of its children are attached, and
        // the finished border is returned for the list to display.
        border.SetValue(Border.ContentProperty, ExpenseGrid);
        return border;
    }

    /// <summary>
    /// Looks up a resource on the page first, then in the application.
    /// </summary>
    private object? FindResource(string key)
    {
        // The page's own dictionary is checked first, so a key defined on the page overrides an
        // application-level key with the same name.
        if (Resources.TryGetValue(key, out var value))
            return value;
        // When there is no current application, or neither dictionary has the key, the method
        // falls through and returns null. Callers then cast that null to Style or IValueConverter.
        if (global::Microsoft.Maui.Controls.Application.Current != null && global::Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }
}
