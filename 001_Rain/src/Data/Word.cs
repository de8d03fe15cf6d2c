namespace Rain.Data
{
    public class Word : IWord
    {
        public string Text { get; private set; }

        public int Occurrences { get; private set; }

        public Word(string text, int occurrences)
        {
            Text = text;
            Occurrences = occurrences;
        }
    }
}
