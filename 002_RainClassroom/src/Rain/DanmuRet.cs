/*
 * Requests a batch of a lesson's danmu by ID cursor, sending start and count for the active user
 * and lesson with Direction fixed at 0. The envelope is merged first, and the Data payload only
 * when the envelope reports success; matching keys in the payload set fields such as Rest_num and
 * Danmu_List. The returned list is this object's own field. A caller that reuses one instance, as
 * GetDanmuList does, must read each batch before the next call clears it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RainClassroom;
using static RainClassroom.Globals;
using ResCallRet = Rain.Data.CallRet;

namespace Rain
{
  public class DanmuRet : RainDataRet
  {
    public int Direction;

    /// <summary>
    /// GetDanmuList reads this after each batch to size its final request.
    /// </summary>
    public int Rest_num;

    public int Response_num;

    public List<DanmuInfo> Danmu_List;

    public DanmuRet()
    {
      Danmu_List = new List<DanmuInfo>();
    }

    public List<DanmuInfo> GetDanmuList(int start, int count)
    {
      // Cleared first so each call returns only its own page.
      Danmu_List.Clear();
     RainUser activeUser = ThisAddIn.ActiveUser;
      ResCallRet resCallRet = RainClassroom.Utils.PostJSON("/api/danmu/danmu_list", new
      {
        user_id = activeUser.UserID,
        auth = activeUser.Auth,
        API_Version = "1.6",
        Locale = ResourcesManager.CurrentUsedCultureName,
        start = start,
        count = count,
        lesson_id = ThisAddIn.ActiveLesson.ID,
        Direction = 0
      });
      if (resCallRet.OK)
      {
        try
        {
          // A parse error is logged.
          JsonConvert.PopulateObject(resCallRet.Response, this);
          ThisAddIn.log("Danmu Start ID: " + start, Definations.LogLevel.Info);
          ThisAddIn.log("Danmu Count: " + count, Definations.LogLevel.Info);
          ThisAddIn.log("DanmuList Response: " + resCallRet.Response, Definations.LogLevel.Info);
          if (base.OK)
          {
            JsonConvert.PopulateObject(base.Data.ToString(), this);
          }
        }
        catch
        {
          ThisAddIn.log("DanmuList Response: " + resCallRet.Response, Definations.LogLevel.Error);
        }
      }

      return Danmu_List;
    }
  }
}
