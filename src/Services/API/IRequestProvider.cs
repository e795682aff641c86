/*
 * Contract for a typed GET returning the response wrapper, optionally without error toasts.
 */
using CYBERO.MobileMaui.Models.ResponseModel;

namespace CYBERO.MobileMaui.Services.API;

public interface IRequestProvider
{
    Task<TResponse> GetAsync<TResult, TResponse>(Uri uri, bool hideToastMessage = false) where TResponse : HttpResponse<TResult>, new();
}
