namespace Rain.Data
{
    /// <summary>
    /// Envelope of the newer server API, which reports its result in code.
    /// </summary>
    public class RainRet_V3
    {
        public int code { get; set; }
    }
}
