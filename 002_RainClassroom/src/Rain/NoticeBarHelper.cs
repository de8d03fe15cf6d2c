namespace Rain
{
    public static class NoticeBarHelper
    {
        /// <summary>
        /// Chooses which icon the notice bar shows and whether it is shown.
        /// </summary>
        public static void SetNBarIcon(NoticeBarVM vm, int index, bool show)
        {
            if (vm == null)
            {
                return;
            }
            vm.IconIndex = index;
            vm.IconShow = show;
        }
    }
}
