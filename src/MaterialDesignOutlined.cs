namespace CYBERO.MobileMaui;

/// <summary>
/// Glyphs of the MaterialDesign icon font.
/// </summary>
public static class MaterialDesignOutlined
{
    public const string Window_close = "\ue5cd";
    public const string Info_outline = "\ue88f";
}
