/*
 * Sends each GET through a new HttpClient with the API version, culture and, when present, token
 * headers, then wraps the response together with its deserialized body.
 */
using Newtonsoft.Json;
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.Models.ResponseModel;

namespace CYBERO.MobileMaui.Services.API;

/// <summary>
/// GET with the session headers. A failed request gives its status without Data, or null when no
/// answer came; either toasts unless hideToastMessage.
/// </summary>
public class RequestProvider : IRequestProvider
{
    public async Task<TResponse> GetAsync<TResult, TResponse>(Uri uri, bool hideToastMessage = false) where TResponse : HttpResponse<TResult>, new()
    {
        try
        {
            using var httpClient = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            request.Headers.Add("X-Api-Version", UtilService.API_VERSION);
            // With no user settings the culture header is still sent, empty.
            request.Headers.Add("Culture", App.UserSettingDetails?.Culture ?? "");
            // The stored token goes in as the Authorization value verbatim; no scheme is added
            // here.
            if (!String.IsNullOrEmpty(App.UserSettingDetails?.Token))
                request.Headers.Add("Authorization", App.UserSettingDetails.Token);

            var response = await httpClient.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();
            var result = new TResponse { HttpResponseMessage = response };
            // Only a success fills Data. Otherwise the body is read as a SyncError for the toast,
            // falling back to the reason phrase when that yields null.
            if (response.IsSuccessStatusCode)
                result.Data = JsonConvert.DeserializeObject<TResult>(content);
            else if (!hideToastMessage)
                App.ShowToast(JsonConvert.DeserializeObject<SyncError>(content)?.Message ?? response.ReasonPhrase);
            return result;
        }
        catch (Exception ex)
        {
            if (!hideToastMessage)
                App.ShowToast(ex.Message);
            return null;
        }
    }
}
