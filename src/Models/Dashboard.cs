/*
 * Four counts that Sync fetches and keeps in UserSetting.Dashboard.
 */
namespace CYBERO.MobileMaui.Models
{
    public class Dashboard
    {
        public int AnticiposAprobar { get; set; }
        public int RendicionesAprobar { get; set; }
        public int AnticiposRendir { get; set; }
        public int RendicionesBorrador { get; set; }
    }
}
