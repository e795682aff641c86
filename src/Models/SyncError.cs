/*
 * Error body parsed by BaseRequest; an Error of oauth selects error_description, otherwise Message
 * is used.
 */
namespace CYBERO.MobileMaui.Models
{
    public class SyncError
    {
        public string Message { get; set; }
        public string Error { get; set; }
        public string error_description { get; set; }
    }
}
