namespace CYBERO.MobileMaui.Models
{
    /// <summary>
    /// Row stored through DatabaseContext: its keys, soft-delete and sync flags.
    /// </summary>
    public interface DBBase
    {
        int Id { get; set; }
        string Guid { get; set; }
        bool Deleted { get; set; }
        bool Synced { get; set; }
        long Fechamod { get; set; }
    }
}
