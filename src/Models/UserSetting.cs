/*
 * Session and preference state for the signed-in user, held in App.UserSettingDetails and
 * serialized to Preferences as JSON. It carries the tokens BaseRequest sends, the sync watermark
 * and flags that SyncHelper reads and updates, and display data such as the name and dashboard
 * counts.
 */
using System;

namespace CYBERO.MobileMaui.Models
{
    public class UserSetting
    {
        /// <summary>
        /// Builds the avatar URL from Crypt.md5 of IdUsuario's text, the size, and the full name
        /// joined by a space; for example, size 64 gives a path ending /64/{Nombre}
        /// {Apellido}/avatar.jpg.
        /// </summary>
        public string Avatar(int size)
        {
            return Services.UtilService.APP_URL + "/" +CYBERO.MobileMaui.Utils.Crypt.md5(IdUsuario.ToString()) + "/" + size + "/" + Nombre + " " + Apellido + "/avatar.jpg";
        }
        public string Culture { get; set; }
        public string Token { get; set; }
        public string RefreshToken { get; set; }

        public long IdUsuario { get; set; }
        public string Nombre { get; set; }
        public string Apellido { get; set; }
        public string Email { get; set; }
        public int IdEmpresa { get; set; }
        public string Moneda { get; set; }
        public Dashboard Dashboard { get; set; }

        private long _lastSync;
        /// <summary>
        /// An unset value (0) reads as the Unix epoch's tick count, 621355968000000000.
        /// </summary>
        public long LastSync
        {
            get
            {
                if (_lastSync == 0)
                    return new DateTime(1970, 1, 1).Ticks;
                else
                    return _lastSync;
            }
            set { _lastSync = value; }
        }
        private long _lastSyncCloud;
        /// <summary>
        /// Same epoch fallback as LastSync, so a first Sync passes 621355968000000000 to
        /// GetExpensesUpdated instead of 0; Sync then stores the server's DateSync here.
        /// </summary>
        public long LastSyncCloud
        {
            get
            {
                if (_lastSyncCloud == 0)
                    return new DateTime(1970, 1, 1).Ticks;
                else
                    return _lastSyncCloud;
            }
            set { _lastSyncCloud = value; }
        }
        public bool SyncError { get; set; }
        public string SyncErrorException { get; set; }
        public bool Syncing { get; set; }
        public int SyncingCounter { get; set; }

        public string DeviceId { get; set; }
        public bool SyncDeviceId { get; set; }
        public bool ShowMagicScanHelpFirstTime { get; set; }
        public bool ShowMagicScan { get; set; }
        public bool ShowRendTcNew { get; set; }
        public bool SyncGastosExternos { get; set; }

        public short LastNovedadVisto { get; set; }
    }
}
