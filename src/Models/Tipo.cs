/*
 * Numeric type code paired with its description text.
 */
namespace CYBERO.MobileMaui.Models
{
    public class Tipo
    {
        public int tipo { get; set; }
        public string descripcion { get; set; }
    }
}
