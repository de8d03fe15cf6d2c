using System;
using System.Net;

namespace Rain.Data
{
    /// <summary>
    /// Result of an HTTP call: OK when a reply arrived with a success status; Exception holds what
    /// the call threw, if anything.
    /// </summary>
    public class CallRet
    {
        public bool OK { get; set; }

        public string Response { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public Exception Exception { get; set; }
    }
}
