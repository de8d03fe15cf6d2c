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
    }
}
