/*
 * Treats an HTTP status code as a success when it lies between 200 and 299 inclusive, so 204
 * passes and 301 fails, whether it is given as the enum or as an int.
 */
using System.Net;

namespace WebUrl35.Helper
{
    internal static class HttpHelper
    {
        public static bool IsSuccessStatusCode(HttpStatusCode code)
        {
            return HttpHelper.IsSuccessStatusCode((int)code);
        }
        public static bool IsSuccessStatusCode(int code)
        {
            return code >= 200 && code <= 299;
        }
    }
}
