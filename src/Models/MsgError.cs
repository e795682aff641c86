/*
 * Error report that Sync sends to MsgErrorService with section, message and stack trace.
 */
namespace CYBERO.MobileMaui.Models
{
    public class MsgError
    {
        public string section { get; set; }
        public string message { get; set; }
        public string stackTrace { get; set; }
    }
}
