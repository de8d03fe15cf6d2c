namespace Rain
{
    /// <summary>
    /// The pages of the overlay window (NativeWin.ActivePageIndex).
    /// </summary>
    public static class NWinPage
    {
        public const int RainPad = 0;
        public const int PPTSlideShows = 3;
        public const int SharedScreen = 5;
    }
}
