namespace Rain.Data
{
    /// <summary>
    /// A word drawn in the word cloud, sized by Occurrences.
    /// </summary>
    public interface IWord
    {
        string Text { get; }

        int Occurrences { get; }
    }
}
