namespace Rain.Utils
{
    public static class CustomizeManager
    {
        /// <summary>
        /// The branding images a customised install may replace.
        /// </summary>
        public enum ImageType
        {
            WhiteLogo,
            TitleLogo,
            NormalLogo,
            Back,
            Stamp
        }
    }
}
