using System.Threading;

namespace RainClassroom
{
    /// <summary>
    /// Messages to the classroom server that several parts send. A msgid ties a message to the
    /// messages that answer or repeat it; a handler called for a server message sends that
    /// message's msgid back.
    /// </summary>
    public static class RainProtocol
    {
        private static int _msgID = 0;

        public static int NewMsgID()
        {
            return Interlocked.Increment(ref _msgID);
        }

        /// <summary>
        /// Tells the server that a mask (remark, call, post, subjective, danmu, wordcloud or all)
        /// was closed here, so that it closes on the other screens too.
        /// </summary>
        public static void WSSend_ClosedMask(int lessonId, int? msgId, string mask)
        {
            Globals.ThisAddIn.RainMessager.Send(ClosedMask(lessonId, msgId, mask));
        }

        public static object ClosedMask(int lessonId, int? msgId, string mask)
        {
            return new { action = "closedmask", lessonid = lessonId, mask = mask, msgid = msgId };
        }
    }
}
