using SQLite;

namespace CYBERO.MobileMaui.Models
{
    /// <summary>
    /// Cached task; a task of Id_TipoTarea 2 in VistaPrincipalEtapa 1 carries external expenses.
    /// </summary>
    public class Tarea
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int Id_TipoTarea { get; set; }
        public int VistaPrincipalEtapa { get; set; }
    }
}
