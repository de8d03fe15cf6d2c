namespace Rain
{
    /// <summary>
    /// A student's reply to a subjective problem (declared for the overlay; the reply list fills it).
    /// </summary>
    public class SubjQuesReplyInfo : BaseVM
    {
        private bool isSend;

        public int ID { get; set; }
        public string Pic { get; set; }
        public string Content { get; set; }

        public bool IsSend
        {
            get { return isSend; }
            set { Set(ref isSend, value); }
        }
    }
}
