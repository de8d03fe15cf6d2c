namespace Rain
{
    /// <summary>
    /// Totals under the answer chart; TPP is the "answered/participants" text.
    /// </summary>
    public class SumData
    {
        public string ProblemType { get; set; }

        public string TPP { get; set; }

        public int Participants { get; set; }

        public int Members { get; set; }

        public int Total { get; set; }

        public bool ShowAnswer { get; set; }
    }
}
