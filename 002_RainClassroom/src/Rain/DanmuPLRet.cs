/*
 * Requests one page of a lesson's danmu by page number and page size for the active user and
 * lesson, and returns danmus_list. The response is merged into this object twice. First the
 * envelope is merged, setting the base result fields. Then, only if it reports success, the Data
 * payload is merged, and its matching keys set count, num_pages and danmus_list. GetDanmuList2
 * reads num_pages from the first response. On a failed request the cleared list comes back empty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RainClassroom;
using static RainClassroom.Globals;
using ResCallRet = Rain.Data.CallRet;

namespace Rain
{
  public class DanmuPLRet : RainDataRet
  {
    public int count;

    public int num_pages;

    public List<DanmuInfo> danmus_list;

    public DanmuPLRet()
    {
      danmus_list = new List<DanmuInfo>();
    }

    public List<DanmuInfo> GetDanmuList(int page, int page_size)
    {
      danmus_list.Clear();
      RainUser activeUser = ThisAddIn.ActiveUser;
      ResCallRet resCallRet = RainClassroom.Utils.PostJSON("/api/danmu/page-list", new
      {
        user_id = activeUser.UserID,
        auth = activeUser.Auth,
        API_Version = "1.6",
        Locale = ResourcesManager.CurrentUsedCultureName,
        page = page,
        page_size = page_size,
        lesson_id = ThisAddIn.ActiveLesson.ID
      });
      if (resCallRet.OK)
      {
        try
        {
          JsonConvert.PopulateObject(resCallRet.Response, this);
          ThisAddIn.log("Danmu Page Index: " + page, Definations.LogLevel.Info);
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

      return danmus_list;
    }
  }
}
