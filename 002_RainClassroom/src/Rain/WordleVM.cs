namespace Rain
{
    public class WordleVM : BaseVM
    {
        private string _wordleType;
        public string WordleType { get { return _wordleType; } set { Set(ref _wordleType, value); } }
        private string _dWord;
        public string DWord { get { return _dWord; } set { Set(ref _dWord, value); } }
        private int _nCount;
        public int NCount { get { return _nCount; } set { Set(ref _nCount, value); } }
        private string _wordTip;
        public string WordTip { get { return _wordTip; } set { Set(ref _wordTip, value); } }

        /// <summary>
        /// Forgets the kind of cloud, the chosen word and its count: the lists are no longer reached
        /// from a word cloud.
        /// </summary>
        public void ClearValue()
        {
            WordleType = null;
            DWord = "";
            NCount = 0;
            WordTip = "";
        }
    }
}
