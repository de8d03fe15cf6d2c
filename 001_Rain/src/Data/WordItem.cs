namespace Rain.Data
{
    /// <summary>
    /// A word of the word cloud and how many comments mention it.
    /// </summary>
    public class WordItem
    {
        public string word;

        public int num;
    }
}
