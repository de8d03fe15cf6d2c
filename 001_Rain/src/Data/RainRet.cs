namespace Rain.Data
{
    /// <summary>
    /// Envelope of the classroom server's replies. Subclasses add their own Data.
    /// </summary>
    public class RainRet
    {
        public int Status { get; set; }

        public string Msg { get; set; }

        /// <summary>
        /// Only 200 is success; 201 is a success that carries a message and is checked by callers.
        /// </summary>
        public bool OK
        {
            get { return Status == 200; }
        }
    }
}
