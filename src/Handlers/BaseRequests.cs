/*
 * Sends HTTP requests to the API with the current session's headers and turns each response into
 * either its body text or an exception. The public BaseRequest wraps the private one. It sends
 * once, and when the error text carries the server's authorization-denied message it calls
 * ReAuthenticate with the stored refresh token, then sends the same request one more time.
 * ReAuthenticate posts the refresh grant through the private overload with isReauth set, parses
 * the returned token, and replaces the user settings in Preferences and in App.UserSettingDetails.
 * Later requests read their Authorization header from App.UserSettingDetails.
 */
using System.Net;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.Services;

namespace CYBERO.MobileMaui.Handlers
{
    public static class BaseRequests
    {
        /// <summary>
        /// Matched with Contains against the error text that the private BaseRequest returns, so it
        /// also triggers when it appears inside a longer message.
        /// </summary>
        public static string DeniedAuth = "Authorization has been denied for this request.";
        /// <summary>
        /// Compared for exact equality with the whole failed response body, so any difference in
        /// spacing or field order sends the body to the generic Message branch instead.
        /// </summary>
        public static string ExpiredRefresh = "{\"error\":\"invalid_grant\"}";

        /// <summary>
        /// Returns the response body on success and throws on any failure, with at most one retry.
        /// Every auth failure path throws an Exception whose Message is "invalid_token", which
        /// SyncHelper.Sync checks so that it skips error reporting.
        /// </summary>
        public static async Task<string> BaseRequest(
            HttpMethod method,
            Uri? url,
            string pathToPostOrGet,
            HttpContent httpContent,
            List<KeyValuePair<string, string>> headers = null)
        {
            var result_ = new ResultRequest();
            result_ = await BaseRequest(method, url, pathToPostOrGet, httpContent, headers, false);
            // Only an error text containing DeniedAuth starts a refresh; every other failed result
            // skips this block and reaches the final throw with its own text.
            if (result_.hasError && result_.result.Contains(DeniedAuth))
            {
                if (!String.IsNullOrEmpty(App.UserSettingDetails?.RefreshToken))
                {
                    // On success ReAuthenticate has already replaced App.UserSettingDetails, so
                    // the retry below sends the new Bearer token in its Authorization header.
                    var result_reauth = await ReAuthenticate(App.UserSettingDetails.RefreshToken);
                    if (!result_reauth.hasError)
                    {
                        // Second and last attempt; any failure here, auth-related or not, is
                        // reported as invalid_token.
                        result_ = await BaseRequest(method, url, pathToPostOrGet, httpContent, headers, false);
                        if (result_.hasError)
                        {
                            throw new Exception("invalid_token");
                        }
                    }
                    else
                    {
                        throw new Exception("invalid_token");
                    }
                }
                else
                {
                    // No refresh token is stored, so no renewal is tried.
                    throw new Exception("invalid_token");
                }
            }
            // Failures that are not about auth surface with the result text as the exception
            // message.
            if (result_.hasError) throw new Exception(result_.result);

            return result_.result;
        }

        /// <summary>
        /// Performs a single send with a new HttpClient per call and reports HTTP errors as a
        /// ResultRequest instead of throwing; network failures and an error body that cannot be
        /// parsed still throw.
        /// </summary>
        private static async Task<ResultRequest> BaseRequest(
            HttpMethod method,
            Uri? url,
            string pathToPostOrGet,
            HttpContent httpContent,
            List<KeyValuePair<string, string>>? headers = null,
            bool isReauth = false)
        {
            using (var httpClient = new HttpClient())
            {
                // pathToPostOrGet is resolved against this base address, so callers give it
                // relative to url.
                httpClient.BaseAddress = url;
                var request = new HttpRequestMessage(method, pathToPostOrGet);
                request.Content = httpContent;
                // Version and culture headers go on every call, including the token refresh; a
                // missing culture is sent as an empty value.
                request.Headers.Add("X-Api-Version", Services.UtilService.API_VERSION);
                request.Headers.Add("Culture", App.UserSettingDetails?.Culture ?? "");
                // The refresh call sets isReauth so the stale access token is not sent with it.
                if (!isReauth)
                {
                    if (!String.IsNullOrEmpty(App.UserSettingDetails?.Token))
                        request.Headers.Add("Authorization", App.UserSettingDetails.Token);
                }
                // Headers supplied by the caller are added after the standard ones.
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        request.Headers.Add(header.Key, header.Value);
                    }
                }

                var response = await httpClient.SendAsync(request);
                // The body is read before the status check because both branches use it.
                var content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    return new ResultRequest()
                    {
                        hasError = false,
                        result = content
                    };
                }
                else
                {
                    // Every non-success body is parsed as a SyncError. An empty body makes
                    // jsonError null, so the property access below throws, and a body that is not
                    // JSON throws inside DeserializeObject.
                    var jsonError = JsonConvert.DeserializeObject<SyncError>(content);
                    // An Error of "oauth" reports error_description as the result text.
                    if(jsonError.Error == "oauth")
                    {
                        return new ResultRequest()
                        {
                            hasError = true,
                            result = jsonError.error_description
                        };
                    }    
                    // An expired refresh grant is reported as invalid_token.
                    if (content == ExpiredRefresh)
                    {
                        return new ResultRequest()
                        {
                            hasError = true,
                            result = "invalid_token"
                        };
                    }
                    // Any other failure reports the body's Message, which is null when the body
                    // has no such field.
                    return new ResultRequest()
                    {
                        hasError = true,
                        result = jsonError.Message
                    };
                }
            }
        }

        /// <summary>
        /// Exchanges refreshToken for a new access token and, on success, stores the rebuilt
        /// settings before returning the raw result. On failure nothing is stored and the failed
        /// ResultRequest is returned as it is.
        /// </summary>
        public static async Task<ResultRequest> ReAuthenticate(string refreshToken)
        {
            var grant_type = "refresh_token";
            // Form-encoded refresh grant carrying the client id and client secret from
            // UtilService.
            var httpContent = new FormUrlEncodedContent(
                new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("refresh_token", refreshToken),
                    new KeyValuePair<string, string>("client_id", Services.UtilService.CLIENT_ID),
                    new KeyValuePair<string, string>("grant_type",grant_type),
                    new KeyValuePair<string, string>("client_secret",Services.UtilService.CLIENT_SECRET),
                });
            // isReauth true keeps the expired Authorization header off this request.
            var result_ = await BaseRequest(HttpMethod.Post, new Uri(Services.UtilService.BASE_URL), Services.UtilService.AUTH_URI, httpContent, null, true);
            if (!result_.hasError)
            {
                var result = JsonConvert.DeserializeObject<Models.Token>(result_.result);
                // configuracion arrives as a JSON string inside the token JSON, so it is
                // deserialized a second time.
                var configuracion = JsonConvert.DeserializeObject<Models.Configuracion>(result.configuracion);
                // Only these fields are set. Others, such as Culture, DeviceId, Dashboard and
                // LastSyncCloud, start at their defaults. After a refresh, LastSyncCloud therefore
                // reads as the epoch tick value, and Culture is sent as an empty header.
                var userSettingDetails = new UserSetting()
                {
                    IdUsuario = configuracion.user.idUsuario,
                    Nombre = configuracion.user.nombre,
                    Apellido = configuracion.user.apellido,
                    Email = configuracion.user.email,
                    Token = "Bearer " + result.access_token,
                    RefreshToken = result.refresh_token,
                    Moneda = configuracion.idMoneda,
                    IdEmpresa = configuracion.user.idEmpresa,
                    ShowMagicScan = configuracion.showMagicScan,
                    ShowRendTcNew = configuracion.showRendTcNew
                };
                // The serialized settings replace the stored entry, and the same object becomes
                // App.UserSettingDetails, which the next request's Authorization header reads.
                if (Preferences.ContainsKey("UserSettingDetails"))
                {
                    Preferences.Remove("UserSettingDetails");
                }
                var userStr = JsonConvert.SerializeObject(userSettingDetails);
                Preferences.Set("UserSettingDetails", userStr);
                App.UserSettingDetails = userSettingDetails;
            }
            return result_;
        }
    }
}
