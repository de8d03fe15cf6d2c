using System.Collections.Generic;
using Rain.Data;
using static RainClassroom.Globals;

namespace Rain
{
  /// <summary>
  /// The comments behind one word of the word cloud.
  /// </summary>
  public class DWordleDetailRet : RainDataRet
  {
    public List<DanmuItem> danmus_list = new List<DanmuItem>();

    /// <summary>
    /// An empty list when the request or the reply fails.
    /// </summary>
    public List<DanmuItem> GetDWordleDetail(string word)
    {
      danmus_list.Clear();
      RainClassroom.RainUser activeUser = ThisAddIn.ActiveUser;
      CallRet callRet = RainClassroom.Utils.PostJSON("/api/danmu/wordle_detail", new
      {
        user_id = activeUser.UserID,
        auth = activeUser.Auth,
        API_Version = "1.6",
        Locale = ResourcesManager.CurrentUsedCultureName,
        lesson_id = ThisAddIn.ActiveLesson.ID,
        word = word
      });
      if (callRet.OK)
      {
        try
        {
          PopulateReply(callRet.Response);
        }
        catch
        {
          ThisAddIn.log("DWordleDetail Response: " + callRet.Response, Definations.LogLevel.Error);
        }
      }

      return danmus_list;
    }
  }
}
