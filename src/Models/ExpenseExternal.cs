/*
 * Carries one external expense as downloaded. ApplyChanges replaces null texts with empty strings.
 * ToExpense copies the fields into a local Expense, with Total becoming Monto and IdMonedaOrigen
 * becoming IdMoneda.
 */
namespace CYBERO.MobileMaui.Models
{
    /// <summary>
    /// External expense as the server lists it for a task.
    /// </summary>
    public class ExpenseExternal
    {
        public string Guid { get; set; }
        public long IdUsuario { get; set; }
        public DateTime Fecha { get; set; }
        public bool Deleted { get; set; }
        public long Fechamod { get; set; }
        public double Total { get; set; }
        public string IdMonedaOrigen { get; set; }
        public string Observacion { get; set; }
        public string URLOrigen { get; set; }
        public string Titulo { get; set; }
        public string NombreOrigen { get; set; }

        /// <summary>
        /// Readies a downloaded item for the merge: texts are never null.
        /// </summary>
        public void ApplyChanges()
        {
            Observacion ??= "";
            URLOrigen ??= "";
            Titulo ??= "";
            NombreOrigen ??= "";
        }

        /// <summary>
        /// Copies the texts as they are, so call ApplyChanges first when nulls must not reach the
        /// Expense.
        /// </summary>
        public Expense ToExpense()
        {
            // Source 3 is WHATSAPP in EnumExpenseSource, the value marking external expenses;
            // members not set here keep Expense's defaults.
            return new Expense
            {
                Guid = Guid,
                IdUsuario = IdUsuario,
                Fecha = Fecha,
                Deleted = Deleted,
                Fechamod = Fechamod,
                Monto = Total,
                IdMoneda = IdMonedaOrigen,
                Observacion = Observacion,
                URLOrigen = URLOrigen,
                Titulo = Titulo,
                NombreOrigen = NombreOrigen,
                Source = 3
            };
        }
    }
}
