namespace Rain.PPTalk
{
    /// <summary>
    /// Pairs an ID with the hint or analysis HTML that belongs to it.
    /// </summary>
    public class Solution
    {
        /// <summary>
        /// 课件ID
        /// </summary>
        public int ID;

        /// <summary>
        /// 提示/解析htmls
        /// </summary>
        public string Htmls;

    }
}
