namespace Rain
{
    /// <summary>
    /// A time-limit choice for sending a problem, or the group entry in front of them. GroupID is
    /// -1 for every entry that is not a group.
    /// </summary>
    public class ProblemOptions : BaseVM
    {
        private string unit;
        private string groupName;
        private bool showGroup;
        private int groupID = -1;
        private int groupCount;

        public ProblemOptions(string num, string unitKey, TimeScale numScale, string text = null, bool showlist = true)
        {
            Num = num;
            NumScale = numScale;
            Text = text;
            Sendable = showlist;
            UnitKey = unitKey;
            Unit = unitKey;
        }

        public string Num { get; private set; }
        public TimeScale NumScale { get; private set; }
        /// <summary>
        /// The fixed text of an entry without a number.
        /// </summary>
        public string Text { get; private set; }
        public bool Sendable { get; private set; }
        public string UnitKey { get; private set; }

        /// <summary>
        /// Takes a key and holds its text in the current language.
        /// </summary>
        public string Unit
        {
            get { return unit; }
            set { Set(ref unit, RainClassroom.Globals.ThisAddIn.LanguageHelperObj.GetMsgLableValue(value)); }
        }

        public string GroupName
        {
            get { return groupName; }
            set { Set(ref groupName, value); }
        }

        public bool ShowGroup
        {
            get { return showGroup; }
            set { Set(ref showGroup, value); }
        }

        public int GroupID
        {
            get { return groupID; }
            set { Set(ref groupID, value); }
        }

        public int GroupCount
        {
            get { return groupCount; }
            set { Set(ref groupCount, value); }
        }
    }
}
