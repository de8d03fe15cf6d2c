using Rain;

namespace RainClassroom.Properties
{
    public static class Resources
    {
        public static System.Drawing.Bitmap start_lesson_back
        {
            get { return CResources.Back; }
        }
        public static System.Drawing.Bitmap ykt_white
        {
            get { return CResources.WhiteLogo; }
        }
        public static System.Drawing.Bitmap TitleLogo
        {
            get { return CResources.TitleLogo; }
        }
        public static System.Drawing.Bitmap meeting
        {
            get { return GetBitmap("meeting"); }
        }
        public static System.Drawing.Bitmap play
        {
            get { return GetBitmap("play"); }
        }

        /// <summary>
        /// The program's own images, embedded as RainClassroom.Properties.Images.name.png.
        /// </summary>
        private static System.Drawing.Bitmap GetBitmap(string name)
        {
            return new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("RainClassroom.Properties.Images." + name + ".png"));
        }
    }
}
