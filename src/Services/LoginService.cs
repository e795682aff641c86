/*
 * Posts JSON to the server's account endpoints through BaseRequests and deserializes the replies.
 * The ciphered ticket, its IV and the e-mail are traded for a Token, and registering a device id
 * returns a bool.
 */
using Newtonsoft.Json;
using System.Text;
using CYBERO.MobileMaui.Handlers;
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.Services;

public class LoginService
{
    /// <summary>
    /// Trades the sign-in page's ticket for the session tokens.
    /// </summary>
    public static async Task<Token> Authenticate(string ciphered, string iv, string email)
    {
        var body = JsonConvert.SerializeObject(new TokenSaml { Ciphered = ciphered, IV = iv, Email = email });
        var result = await BaseRequests.BaseRequest(HttpMethod.Post, new Uri(UtilService.BASE_URL), "/account/authenticate", new StringContent(body, Encoding.UTF8, "application/json"));
        return JsonConvert.DeserializeObject<Token>(result);
    }

    public static async Task<bool> RegisterDeviceId(string deviceId)
    {
        // The anonymous object serializes to a JSON object whose single member is DeviceId.
        var body = JsonConvert.SerializeObject(new { DeviceId = deviceId });
        var result = await BaseRequests.BaseRequest(HttpMethod.Post, new Uri(UtilService.BASE_URL), "/account/registerDevice", new StringContent(body, Encoding.UTF8, "application/json"));
        return JsonConvert.DeserializeObject<bool>(result);
    }
}
