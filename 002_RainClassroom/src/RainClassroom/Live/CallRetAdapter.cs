/*
 * Reduces a CallRet to an HTTP status code and response body, so that servers answering with error
 * statuses yield data instead of exceptions, while other failures are rethrown.
 */
using Rain.Data;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace RainClassroom.Live
{
    public static class CallRetAdapter
    {
        public static async Task<(HttpStatusCode, string)> Adapt(this CallRet ret)
        {
            // ProtocolError means the server replied with an error status, so its response is read
            // for the code and body.
            if (ret.Exception is WebException webEx && webEx.Status == WebExceptionStatus.ProtocolError)
            {
                using var stream = webEx.Response.GetResponseStream();
                using var reader = new StreamReader(stream);
                return (((HttpWebResponse)webEx.Response).StatusCode, await reader.ReadToEndAsync());
            }
            else if (ret.Exception is null)
            {
                return (ret.StatusCode, ret.Response);
            }
            else
            {
                throw ret.Exception;
            }
        }
    }
}
