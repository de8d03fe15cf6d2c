namespace RainClassroom
{
    /// <summary>
    /// The teacher's slide-show settings (RainUser.PPT_Config_Data), filled from the login data.
    /// </summary>
    public class PPTConfigData
    {
        public bool problem_show_answer { get; set; }

        public bool show_user_profile { get; set; }

        /// <summary>
        /// 1 shows the students' emoji, 0 hides them.
        /// </summary>
        public int show_emoji { get; set; } = 1;

        public DanmakuConfigData DanmakuConfig { get; set; } = new DanmakuConfigData();

        public class DanmakuConfigData
        {
            public bool ShowAnim { get; set; } = true;

            /// <summary>
            /// Factor on the speed of flying danmaku.
            /// </summary>
            public double SpeedRatio { get; set; } = 1d;
        }
    }
}
