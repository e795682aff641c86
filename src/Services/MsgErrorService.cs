using Newtonsoft.Json;
using System.Text;
using CYBERO.MobileMaui.Handlers;
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Services;

public class MsgErrorService
{
    /// <summary>
    /// Reports an error to the server; a report that cannot be sent is dropped.
    /// </summary>
    public static async Task SendError(MsgError error)
    {
        try
        {
            var body = new StringContent(JsonConvert.SerializeObject(error), Encoding.UTF8, "application/json");
            await BaseRequests.BaseRequest(HttpMethod.Post, new Uri(UtilService.BASE_URL), "/error/send", body);
        }
        catch (Exception) { }
    }
}
