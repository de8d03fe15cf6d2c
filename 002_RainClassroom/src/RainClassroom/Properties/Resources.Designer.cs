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
    }
}
