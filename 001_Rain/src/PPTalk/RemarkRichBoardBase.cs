namespace Rain.PPTalk
{
    /// <summary>
    /// Holds only the size of the remark backing image, without any position.
    /// </summary>
    public class RemarkRichBoardBase
    {

        /// <summary>
        /// 垫图宽度
        /// </summary>
        public float Width;
        /// <summary>
        /// 垫图高度
        /// </summary>
        public float Height;
    }
}
