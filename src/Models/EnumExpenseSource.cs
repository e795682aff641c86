namespace CYBERO.MobileMaui.Models
{
    /// <summary>
    /// Where an expense was entered; 3 marks the external expenses.
    /// </summary>
    public enum EnumExpenseSource : short
    {
        MOBILEAPP = 1,
        WEBSITE = 2,
        WHATSAPP = 3,
        TELEGRAM = 4,
        MESSENGER = 5
    }
}
