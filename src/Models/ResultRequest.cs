namespace CYBERO.MobileMaui.Models
{
    /// <summary>
    /// Outcome of a request: the body, or the error text when hasError.
    /// </summary>
    public class ResultRequest
    {
        public bool hasError { get; set; }
        public string result { get; set; }
    }
}
