using System.Windows;

namespace Rain
{
    /// <summary>
    /// One entry of the overlay menu. TKey names its text, PKey its picture; Target is the panel it opens.
    /// </summary>
    public class MenuItem : BaseVM
    {
        private string tKey;
        private string pKey;
        private int unreadNum;

        public MenuItem(string tKey, string pKey, UIElement target, string command, bool isCommon = true)
        {
            this.tKey = tKey;
            this.pKey = pKey;
            Target = target;
            Command = command;
            IsCommon = isCommon;
        }

        public UIElement Target { get; private set; }
        public string Command { get; private set; }
        /// <summary>
        /// false for the problem entries, which the menu holds only on a problem slide.
        /// </summary>
        public bool IsCommon { get; private set; }

        /// <summary>
        /// Setting it (even to the same key) looks the text up again in the current language.
        /// </summary>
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

        public int UnreadNum
        {
            get { return unreadNum; }
            set { Set(ref unreadNum, value); }
        }

        public void SetSwitch(string tKey, string pKey, string command)
        {
            Command = command;
            PKey = pKey;
            TKey = tKey;
        }
    }
}
