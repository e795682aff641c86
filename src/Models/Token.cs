/*
 * Token response; configuracion holds further JSON that is parsed into Configuracion.
 */
namespace CYBERO.MobileMaui.Models
{
    public class Token
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string configuracion { get; set; }
    }
}
