namespace Rain
{
    /// <summary>
    /// Where the paper list is: how deep in the folders and the folder above.
    /// </summary>
    public class QuizVM : BaseVM
    {
        private int _folderLevel;
        public int FolderLevel { get { return _folderLevel; } set { Set(ref _folderLevel, value); } }
        private int _upperID;
        public int UpperID { get { return _upperID; } set { Set(ref _upperID, value); } }
    }
}
