/*
 * Item holding an image path, a title and a subtitle.
 */
namespace CYBERO.MobileMaui.Models
{
    public class Novedad
    {
        public string ImagePath { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
    }
}
