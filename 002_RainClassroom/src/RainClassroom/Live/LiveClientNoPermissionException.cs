/*
 * Derives from LiveClientException, so a handler that catches the base also catches a refused
 * permission.
 */
namespace RainClassroom.Live
{
    /// <summary>
    /// 后台拒绝直播权限，Message 是后台给出的提示
    /// </summary>
    public class LiveClientNoPermissionException : LiveClientException
    {
        public LiveClientNoPermissionException(string message) : base(message)
        {
        }
    }
}
