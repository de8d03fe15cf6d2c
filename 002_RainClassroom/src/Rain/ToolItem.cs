namespace Rain
{
    /// <summary>
    /// A tool of the post and reply viewers. TKey is both its command and the key of its text.
    /// </summary>
    public class ToolItem : BaseVM
    {
        private string tKey;
        private string pKey;
        private bool isEnabled = true;

        public ToolItem(string tKey, string pKey)
        {
            this.tKey = tKey;
            this.pKey = pKey;
        }

        public string TKey
        {
            get { return tKey; }
            set { tKey = value; OnPropertyChanged("TKey"); OnPropertyChanged("Text"); }
        }

        public string PKey
        {
            get { return pKey; }
            set { pKey = value; OnPropertyChanged("PKey"); }
        }

        public string Text
        {
            get { return RainClassroom.Globals.ThisAddIn.LanguageHelperObj.GetMsgLableValue(tKey); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { Set(ref isEnabled, value); }
        }
    }
}
