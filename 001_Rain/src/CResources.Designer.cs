namespace Rain
{
    public static class CResources
    {
        public static System.Drawing.Bitmap WhiteLogo
        {
            get
            {
                System.Drawing.Bitmap bitmap = Utils.StreamFileUtils.CheckFile(Utils.CustomizeManager.ImageType.WhiteLogo);
                if (bitmap == null || CResources.useDefault)
                {
                    return RainData.Properties.Resources.ykt_white;
                }
                return bitmap;
            }
        }

        public static System.Drawing.Bitmap TitleLogo
        {
            get
            {
                System.Drawing.Bitmap bitmap = Utils.StreamFileUtils.CheckFile(Utils.CustomizeManager.ImageType.TitleLogo);
                if (bitmap == null || CResources.useDefault)
                {
                    return RainData.Properties.Resources.ykt_title;
                }
                return bitmap;
            }
        }

        public static System.Drawing.Bitmap NormalLogo
        {
            get
            {
                System.Drawing.Bitmap bitmap = Utils.StreamFileUtils.CheckFile(Utils.CustomizeManager.ImageType.NormalLogo);
                if (bitmap == null || CResources.useDefault)
                {
                    return RainData.Properties.Resources.RainClassroom_logo;
                }
                return bitmap;
            }
        }

        public static System.Drawing.Bitmap Back
        {
            get
            {
                System.Drawing.Bitmap bitmap = Utils.StreamFileUtils.CheckFile(Utils.CustomizeManager.ImageType.Back);
                if (bitmap == null || CResources.useDefault)
                {
                    return RainData.Properties.Resources.start_lesson_back;
                }
                return bitmap;
            }
        }

        public static System.Drawing.Bitmap Stamp
        {
            get
            {
                System.Drawing.Bitmap bitmap = Utils.StreamFileUtils.CheckFile(Utils.CustomizeManager.ImageType.Stamp);
                if (bitmap == null || CResources.useDefault)
                {
                    return null;
                }
                return bitmap;
            }
        }

        public static void SetDefault(bool defa)
        {
            CResources.useDefault = defa;
        }

        private static bool useDefault = true;
    }
}
