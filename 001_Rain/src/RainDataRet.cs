using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rain.Data;

namespace Rain
{
    public class RainDataRet : RainRet
    {
        /// <summary>
        /// JSON payload of the response, carried alongside the members inherited from RainRet.
        /// </summary>
        public JObject Data { get; set; }

        /// <summary>
        /// Reads a reply in two passes: the envelope, then, when it is OK, the payload in Data.
        /// Throws when the reply is not JSON or an OK reply has no Data.
        /// </summary>
        internal void PopulateReply(string response)
        {
            JsonConvert.PopulateObject(response, this);
            if (OK)
            {
                JsonConvert.PopulateObject(Data.ToString(), this);
            }
        }
    }
}
