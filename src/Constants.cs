/*
 * Builds the local database path under the app data folder, and the external-expenses request URL
 * template on the server base address.
 */
using CYBERO.MobileMaui.Services;

namespace CYBERO.MobileMaui;

public static class Constants
{
    public const string DatabaseFilename = "TE.MobileMaui.db3";

    public static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);

    /// <summary>
    /// {0} the task id, {1} the user id.
    /// </summary>
    public static string GetGastosExternos => UtilService.BASE_URL + "/expense/getGastosExternos?idTarea={0}&idUsuario={1}";
}
