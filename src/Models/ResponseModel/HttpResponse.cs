namespace CYBERO.MobileMaui.Models.ResponseModel
{
    /// <summary>
    /// A server answer: its status and, when OK, its body read as T.
    /// </summary>
    public class HttpResponse<T>
    {
        public HttpResponseMessage HttpResponseMessage { get; set; }
        public T Data { get; set; }
    }
}
