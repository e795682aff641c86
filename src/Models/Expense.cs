/*
 * Defines the expense row stored locally, with [Ignore] marking computed or server-only members
 * that are not columns. Guid is the primary key. ID holds the server's key on rows read from the
 * server, and ServerIdGasto keeps that key locally. Synced, Deleted and ServerIdGasto decide which
 * rows SyncHelper pushes. ImagenUrl and the two download flags decide whether Imagen and
 * ImagenSmall return a local file path or a server URL.
 */
using SQLite;

namespace CYBERO.MobileMaui.Models
{
    public class Expense : DBBase
    {
        /// <summary>
        /// 0 means unset; the Source getter reports it as 1.
        /// </summary>
        private short _source = 0;
        /// <summary>
        /// Raw local path; the Imagen getter decides whether to expose it.
        /// </summary>
        private string _imagen = "";

        [Ignore]
        public long ID { get; set; }

        public int Id { get; set; }

        [PrimaryKey]
        public string Guid { get; set; }

        public long IdUsuario { get; set; }

        public int Tipo { get; set; }

        public string? IdMoneda { get; set; }

        public double Monto { get; set; }

        [Ignore]
        public string MontoMoneda { get { return (IdMoneda != null ? IdMoneda : "$") + " " + Monto.ToString("N2"); } }

        [Ignore]
        public string MontoStr { get; set; }

        public DateTime Fecha { get; set; }

        public string Observacion { get; set; }

        /// <summary>
        /// Never returns 0, so an unset source is treated as whichever EnumExpenseSource member has
        /// value 1.
        /// </summary>
        public short Source
        {
            get 
            {
                if (_source == 0)
                    return 1;
                else
                    return _source; 
            }
            set { _source = value; }
        }

        /// <summary>
        /// Returns a one-character glyph string for each known source, or an empty string for any
        /// other value; SourceIconFont gives the font name for that glyph.
        /// </summary>
        [Ignore]
        public string SourceIcon
        {
            get
            {
                string fa = "";
                switch (Source)
                {
                    case (short)EnumExpenseSource.WEBSITE: fa = (char)0xE32C + ""; break;
                    case (short)EnumExpenseSource.WHATSAPP: fa = (char)0xE900 + ""; break;
                    case (short)EnumExpenseSource.TELEGRAM: fa = (char)0xE902 + ""; break;
                    case (short)EnumExpenseSource.MESSENGER: fa = (char)0xE901 + "";break;
                    case (short)EnumExpenseSource.MOBILEAPP: fa = (char)0xF2C6 + ""; break;
                    default:break;
                }
                return fa;
            }
        }

        [Ignore]
        public string SourceIconFont
        {
            get
            {
                string fa = "";
                switch (Source)
                {
                    case (short)EnumExpenseSource.WEBSITE: fa = "MaterialDesign"; break;
                    case (short)EnumExpenseSource.WHATSAPP: fa = "MyIcons"; break;
                    case (short)EnumExpenseSource.TELEGRAM: fa = "MyIcons"; break;
                    case (short)EnumExpenseSource.MESSENGER: fa = "MyIcons"; break;
                    case (short)EnumExpenseSource.MOBILEAPP: fa = "FaBrands"; break;
                    default: break;
                }
                return fa;
            }
        }

        /// <summary>
        /// The getter chooses what to display. It returns the stored path when the big image was
        /// downloaded or the row is not yet synced; otherwise it builds a server URL from the last
        /// segment of ImagenUrl. Example: ImagenUrl ending /abc-1.png gives APP_URL +
        /// /comprobantes/abc-1.png/720/960/70/blob.jpg. A stored path with Synced true, the big
        /// image not downloaded and no URL yields an empty string. The setter stores the raw value.
        /// </summary>
        public string Imagen
        {
            get
            {
                string imgsrc = "";
                if (!string.IsNullOrEmpty(_imagen))
                {
                    if (ImagenBigDownloaded || !Synced)
                        imgsrc = _imagen;
                    else if (!string.IsNullOrEmpty(ImagenUrl))
                    {
                        string downloadUrlDecodeedFixed = ImagenUrl;
                        string fileName = downloadUrlDecodeedFixed.Substring(downloadUrlDecodeedFixed.LastIndexOf("/") + 1);
                        string extension = fileName.Substring(fileName.LastIndexOf("."));
                        imgsrc = Services.UtilService.APP_URL + "/comprobantes/" + fileName + "/720/960/70/blob.jpg";
                    }
                }
                else if (!string.IsNullOrEmpty(ImagenUrl))
                {
                    string downloadUrlDecodeedFixed = ImagenUrl;
                    string fileName = downloadUrlDecodeedFixed.Substring(downloadUrlDecodeedFixed.LastIndexOf("/") + 1);
                    string extension = fileName.Substring(fileName.LastIndexOf("."));
                    imgsrc = Services.UtilService.APP_URL + "/comprobantes/" + fileName + "/720/960/70/blob.jpg";
                }
                return imgsrc;
            }
            set { _imagen = value; }
        }

        [Ignore]
        public string ImagenSmall
        {
            get
            {
                string imgsrc = "";
                if (!string.IsNullOrEmpty(_imagen) && ImagenSmallDownloaded)
                {
                    string extension = _imagen.Substring(_imagen.LastIndexOf("."));
                    imgsrc = _imagen.Replace(extension, "_s" + extension);
                }
                else if (!string.IsNullOrEmpty(_imagen) && !ImagenSmallDownloaded)
                {
                    imgsrc = _imagen;                    
                }
                else if (!string.IsNullOrEmpty(ImagenUrl))
                {                    
                    string downloadUrlDecodeedFixed = ImagenUrl;
                    string fileName = downloadUrlDecodeedFixed.Substring(downloadUrlDecodeedFixed.LastIndexOf("/") + 1);
                    string extension = fileName.Substring(fileName.LastIndexOf("."));
                    imgsrc = Services.UtilService.APP_URL + "/comprobantes/" + fileName + "/100/133/70/blob.jpg";
                }
                return imgsrc;
            }
        }

        /// <summary>
        /// SyncHelper sets these after each download; while either one is false, the row stays in
        /// the download pass.
        /// </summary>
        public bool ImagenBigDownloaded { get; set; }
        public bool ImagenSmallDownloaded { get; set; }
        public string ImagenUrl { get; set; } = "";

        /// <summary>
        /// Stays 0 until the server has the row; PushLocalExpenses and Sync use it to tell new rows
        /// from known ones and to match server rows.
        /// </summary>
        public long ServerIdGasto { get; set; }

        public long IdRendicion { get; set; }

        public bool UploadImage { get; set; }

        public bool ScanImage { get; set; }

        public bool Deleted { get; set; }

        /// <summary>
        /// Sync sets this to one tick before the run's start for rows written from the server.
        /// </summary>
        public long Fechamod { get; set; }

        /// <summary>
        /// False together with ServerIdGasto above 0 marks a local change that PushLocalExpenses
        /// sends.
        /// </summary>
        public bool Synced { get; set; }

        public bool Scanning { get; set; }

        public int Status { get; set; }

        public string URLOrigen { get; set; }

        public string Titulo { get; set; }

        public string NombreOrigen { get; set; }

        /// <summary>
        /// True only for scan rows that are still scanning or not yet synced.
        /// </summary>
        [Ignore]
        public bool ShowManuallyText
        {get{return ScanImage && (Scanning || !Synced);}}

        /// <summary>
        /// MemberwiseClone copies every field, including the private _imagen and _source, and
        /// shares the same string references; Sync builds its merged rows from such a copy of the
        /// server row.
        /// </summary>
        public Expense ShallowCopy()
        {
            return (Expense)this.MemberwiseClone();
        }
    }
}
