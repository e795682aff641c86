/*
 * Settings payload nested as a JSON string in Token.configuracion, read at login and refresh.
 */
namespace CYBERO.MobileMaui.Models
{
    public class Configuracion
    {
        public User user { get; set; }
        public string idMoneda { get; set; }
        public bool showMagicScan { get; set; }
        public bool showRendTcNew { get; set; }
    }
}
