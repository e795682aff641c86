/*
 * Fetches dashboard counts by posting an empty body to the dashboard count endpoint through the
 * shared request helper, then turning the JSON reply into a Dashboard with Newtonsoft.
 */
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.Handlers;
using System.Net.Http;

namespace CYBERO.MobileMaui.Services;

public class DashboardService
{
    private static string DASHBOARDCOUNT_URI = $"{UtilService.BASE_URL}/dashboard/getDashboardCount";

    public static async Task<Dashboard> GetDashboardCount()
    {
        var uriBase = string.Format(DASHBOARDCOUNT_URI);
        var requestBody = new StringContent("");
        var dashboardJSON = await BaseRequests.BaseRequest(HttpMethod.Post, new Uri(UtilService.BASE_URL), uriBase, requestBody);
        // A reply holding the JSON literal null yields a null Dashboard.
        var dashboardData = Newtonsoft.Json.JsonConvert.DeserializeObject<CYBERO.MobileMaui.Models.Dashboard>(dashboardJSON);

        return dashboardData;
    }
}
