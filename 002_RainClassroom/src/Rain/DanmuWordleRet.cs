using System.Collections.Generic;
using Rain.Data;
using static RainClassroom.Globals;

namespace Rain
{
  /// <summary>
  /// The lesson's comment word cloud: each word with the number of comments that mention it.
  /// </summary>
  public class DanmuWordleRet : RainDataRet
  {
    public List<WordItem> wordle_list = new List<WordItem>();

    /// <summary>
    /// An empty list when the request or the reply fails.
    /// </summary>
    public List<WordItem> GetDanmuWordle()
    {
      wordle_list.Clear();
      RainClassroom.RainUser activeUser = ThisAddIn.ActiveUser;
      CallRet callRet = RainClassroom.Utils.PostJSON("/api/danmu/wordle", new
      {
        user_id = activeUser.UserID,
        auth = activeUser.Auth,
        API_Version = "1.6",
        Locale = ResourcesManager.CurrentUsedCultureName,
        lesson_id = ThisAddIn.ActiveLesson.ID
      });
      if (callRet.OK)
      {
        try
        {
          PopulateReply(callRet.Response);
        }
        catch
        {
          ThisAddIn.log("DanmuWordle Response: " + callRet.Response, Definations.LogLevel.Error);
        }
      }

      return wordle_list;
    }
  }
}
