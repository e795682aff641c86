/*
 * User fields copied into UserSetting at login and at token refresh.
 */
namespace CYBERO.MobileMaui.Models
{
    public class User
    {
        public long idUsuario { get; set; }
        public string nombre { get; set; }
        public string apellido { get; set; }
        public string email { get; set; }
        public int idEmpresa { get; set; }
    }
}
