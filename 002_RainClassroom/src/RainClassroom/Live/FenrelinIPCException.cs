/*
 * Exception type for interprocess communication failures, carrying a message and optionally the
 * exception that caused it.
 */
using System;

namespace RainClassroom.Live
{
    /// <summary>
    /// 与快手直播间插件通信时发生异常
    /// </summary>
    public class FenrelinIPCException : Exception
    {
        public FenrelinIPCException(string message) : base(message)
        {
        }
        /// <summary>
        /// Keeps the lower-level failure as InnerException for callers to inspect.
        /// </summary>
        public FenrelinIPCException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
