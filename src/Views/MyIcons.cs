namespace CYBERO.MobileMaui.Views
{
    /// <summary>
    /// Each value is one Private Use Area character, so it renders as an icon only with the
    /// matching icon font applied.
    /// </summary>
    internal static class MyIcons
    {
        /// <summary>
        /// MyIcons.MercadoPago
        /// </summary>
        public const string MercadoPago = "\ue900";
        /// <summary>
        /// MyIcons.Visa
        /// </summary>
        public const string Visa = "\ue901";
        /// <summary>
        /// MyIcons.Amex
        /// </summary>
        public const string Amex = "\ue902";
        /// <summary>
        /// MyIcons.Scanning
        /// </summary>
        public const string Scanning = "\ue903";
    }
}
