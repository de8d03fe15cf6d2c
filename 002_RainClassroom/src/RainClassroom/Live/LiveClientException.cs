/*
 * Carries only a message; LiveClientNoPermissionException derives from it for a refused
 * permission.
 */
using System;

namespace RainClassroom.Live
{
    /// <summary>
    /// 直播后台请求失败
    /// </summary>
    public class LiveClientException : Exception
    {
        public LiveClientException(string message) : base(message)
        {
        }
    }
}
