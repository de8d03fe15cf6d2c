namespace Rain.Data
{
    /// <summary>
    /// A comment behind a word of the word cloud.
    /// </summary>
    public class DanmuItem
    {
        public int ID { get; set; }

        public string Message { get; set; }
    }
}
