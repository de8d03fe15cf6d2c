/*
 * Loads a lesson's danmu into UI-bound collections on worker threads, and fetches word-cloud
 * counts and the danmu behind a single word. GetDanmuList pages through DanmuRet with an ID
 * cursor, and GetDanmuList2 pages through DanmuPLRet by page number. Both add every item through
 * ThisAddIn.Dispatcher and raise DataLoading at most once, after the first page. GetDanmuWordle
 * fills WordleInfo, which GetWorldeCount reads. GetDWList fills WordleList and reports its size
 * through WordleAdded. DanmuCollection is a separate id-to-text map that AddDanmu keeps free of
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Rain.Data;
using static RainClassroom.Globals;


namespace Rain
{
  public class DanmuManager
  {
    public delegate void DataLoadingEventHander();

    public delegate void WordleAddedEventHander(int value);

    /// <summary>
    /// Filled only by AddDanmu; GetDanmuList clears it on its worker thread but adds nothing to it.
    /// </summary>
    public Dictionary<int, string> DanmuCollection;

    public ObservableCollection<DanmuInfo> DanmuCol;

    /// <summary>
    /// When false, GetDanmuList2 stops after loading page 2, and clearing it also ends that
    /// method's retry of an empty or failed page.
    /// </summary>
    public bool DataShow;

    public ObservableCollection<DanmuInfo> WordleList;

    /// <summary>
    /// Word to count, written by GetDanmuWordle on the dispatcher and read by GetWorldeCount.
    /// </summary>
    public Dictionary<string, int> WordleInfo;

    /// <summary>
    /// Each read builds a new list snapshot of DanmuCollection.
    /// </summary>
    public List<KeyValuePair<int, string>> DanmuList => DanmuCollection.ToList();

    /// <summary>
    /// Raised from a worker thread, not from the dispatcher.
    /// </summary>
    public event DataLoadingEventHander DataLoading;

    public event WordleAddedEventHander WordleAdded;

    public DanmuManager()
    {
      DanmuCollection = new Dictionary<int, string>();
      WordleList = new ObservableCollection<DanmuInfo>();
      DanmuCol = new ObservableCollection<DanmuInfo>();
      WordleInfo = new Dictionary<string, int>();
    }

    /// <summary>
    /// The cursor starts at int.MaxValue and each request asks for up to 100 items; the returned
    /// list is the same DanmuRet field on every call, so each batch is added before the next
    /// request clears it.
    /// </summary>
    public void GetDanmuList()
    {
      // Unlike GetDanmuList2, this clear runs on the calling thread.
      DanmuCol.Clear();

      Thread thread = new Thread(() =>
      {
        try
        {
          DanmuCollection.Clear();
          DanmuRet danmuRet = new DanmuRet();
          int start = int.MaxValue;
          int count = 100;
          bool lastPage = false;
          bool loadingRaised = false;
          // The loop ends on an empty batch or when Rest_num falls below count. Example: if
          // Rest_num is 30 after a batch, count becomes 30 and lastPage ends the loop, leaving
          // those 30 to the request after it.
          while (count > 0 && !lastPage)
          {
            List<DanmuInfo> danmuList = danmuRet.GetDanmuList(start, count);
            if (danmuList.Count > 0)
            {
              // DanmuCol is bound to the UI, so items are added on the dispatcher thread.
              ThisAddIn.Dispatcher.Invoke(delegate
              {
                for (int j = 0; j < danmuList.Count; j++)
                {
                  DanmuCol.Add(danmuList[j]);
                }
              });

              ThisAddIn.log("AddDanmu Number: " + DanmuCol.Count, Definations.LogLevel.Info);
              start = danmuList[danmuList.Count - 1].ID;
              if (danmuRet.Rest_num < count)
              {
                count = danmuRet.Rest_num;
                lastPage = true;
              }

              if (!loadingRaised)
              {
                loadingRaised = true;
                if (DataLoading != null)
                {
                  DataLoading();
                }
              }

              ThisAddIn.log("Danmu Left to Get: " + danmuRet.Rest_num, Definations.LogLevel.Info);
            }
            else
            {
              // An empty batch sets count to 0, so the request after the loop asks for zero items.
              count = 0;
            }
          }

          // Runs after every loop exit; after a short batch it fetches the Rest_num items left
          // after the last start ID.
          List<DanmuInfo> restList = danmuRet.GetDanmuList(start, count);
          if (restList.Count > 0)
          {
            ThisAddIn.Dispatcher.Invoke(delegate
            {
              for (int k = 0; k < restList.Count; k++)
              {
                DanmuCol.Add(restList[k]);
              }
            });

            ThisAddIn.log("AddDanmu Number: " + DanmuCol.Count, Definations.LogLevel.Info);
            ThisAddIn.log("Danmu Left to Get: " + danmuRet.Rest_num, Definations.LogLevel.Info);
          }
        }
        catch (Exception ex)
        {
          ThisAddIn.log("GetDanmuList Failed. " + ex, Definations.LogLevel.Error);
        }
      });
      thread.Start();
    }

    /// <summary>
    /// Fetches page 1 with a page size of 100, then further pages up to the num_pages reported by
    /// the first response.
    /// </summary>
    public void GetDanmuList2()
    {
      // Cleared on the dispatcher thread too: the lesson-resume path calls this from the server connection.
      ThisAddIn.Dispatcher.Invoke(delegate { DanmuCol.Clear(); });
      Thread thread = new Thread(() =>
      {
        try
        {
          DanmuPLRet danmuPLRet = new DanmuPLRet();
          int page = 1;
          int page_size = 100;
          bool loadingRaised = false;
          List<DanmuInfo> danmuList = danmuPLRet.GetDanmuList(page, page_size);
          for (int i = 0; i < danmuList.Count; i++)
          {
            ThisAddIn.Dispatcher.Invoke(delegate
            {
              try
              {
                // The lambda captures the loop variable i, but Dispatcher.Invoke is synchronous,
                // so each add reads the index before the loop advances.
                DanmuCol.Add(danmuList[i]);
              }
              catch (Exception ex)
              {
                ThisAddIn.log("AddDanmu Failed. " + ex, Definations.LogLevel.Info);
              }
            });
          }

          // loadingRaised is always false here, so DataLoading is raised once, after page 1, even
          // when that page is empty.
          if (!loadingRaised)
          {
            loadingRaised = true;
            if (DataLoading != null)
            {
              DataLoading();
            }
          }

          // Example: with num_pages 3 and no retries, the loop runs for i = 1 and 2 and requests
          // pages 2 and 3.
          int num_pages = danmuPLRet.num_pages;
          page++;
          for (int i = 1; i < num_pages; i++)
          {
            DanmuPLRet pageRet = new DanmuPLRet();
            List<DanmuInfo> pageList = pageRet.GetDanmuList(page, page_size);
            for (int j = 0; j < pageList.Count; j++)
            {
              ThisAddIn.Dispatcher.Invoke(delegate
              {
                try
                {
                  DanmuCol.Add(pageList[j]);
                }
                catch (Exception ex)
                {
                  ThisAddIn.log("AddDanmu Failed. " + ex, Definations.LogLevel.Info);
                }
              });
            }

            // Checked after each page is added, so clearing DataShow stops loading once the
            // current page is in.
            if (!DataShow)
            {
              break;
            }

            if (pageRet.Status == 200 && pageList.Count > 0)
            {
              page++;
            }
            else
            {
              // A failed or empty page undoes the loop step, so the same page number is requested
              // again, a second later, until it returns data or DataShow is cleared.
              i--;
              Thread.Sleep(1000);
            }

            ThisAddIn.log("AddDanmu ADDONCE. " + pageList.Count, Definations.LogLevel.Info);
            ThisAddIn.log("AddDanmu Total. " + DanmuCol.Count, Definations.LogLevel.Info);
          }
        }
        catch (Exception ex)
        {
          ThisAddIn.log("GetDanmuList2 Failed. " + ex, Definations.LogLevel.Error);
        }
      });
      thread.Start();
    }

    /// <summary>
    /// The request runs on the calling thread and the words come back in server order; each
    /// WordleInfo write goes through the dispatcher and overwrites the count of a word already
    /// present.
    /// </summary>
    public List<IWord> GetDanmuWordle()
    {
      DanmuWordleRet danmuWordleRet = new DanmuWordleRet();
      List<WordItem> list = danmuWordleRet.GetDanmuWordle();
      List<IWord> words = new List<IWord>();
      for (int i = 0; i < list.Count; i++)
      {
        words.Add(new Word(list[i].word, list[i].num));
        ThisAddIn.Dispatcher.Invoke(delegate
        {
          try
          {
            if (WordleInfo.ContainsKey(list[i].word))
            {
              WordleInfo[list[i].word] = list[i].num;
            }
            else
            {
              WordleInfo.Add(list[i].word, list[i].num);
            }
          }
          catch (Exception ex)
          {
            ThisAddIn.log("Add WordleInfo Failed. " + ex, Definations.LogLevel.Info);
          }
        });
      }

      return words;
    }

    /// <summary>
    /// An unknown word returns 0, the same value as a word whose stored count is 0.
    /// </summary>
    public int GetWorldeCount(string text)
    {
      if (WordleInfo.ContainsKey(text))
      {
        return WordleInfo[text];
      }

      ThisAddIn.log("Find Wordle Count Failed. ", Definations.LogLevel.Info);
      return 0;
    }

    /// <summary>
    /// Clears WordleList on the calling thread, then fetches the danmu for one word on a worker and
    /// adds each through the dispatcher.
    /// </summary>
    public void GetDWList(string danmu)
    {
      WordleList.Clear();
      Thread thread = new Thread(() =>
      {
        DWordleDetailRet danmuWordleDetail = new DWordleDetailRet();
        List<DanmuItem> wordleDetail = danmuWordleDetail.GetDWordleDetail(danmu);
        for (int i = 0; i < wordleDetail.Count; i++)
        {
          ThisAddIn.Dispatcher.Invoke(delegate
          {
            try
            {
              WordleList.Add(new DanmuInfo(wordleDetail[i]));
            }
            catch (Exception ex)
            {
              ThisAddIn.log("Wordle Danmus Failed. " + ex, Definations.LogLevel.Info);
            }
          });
        }

        // The reported count is the number fetched, which includes any item whose add failed and
        // was only logged.
        if (WordleAdded != null)
        {
          WordleAdded(wordleDetail.Count);
        }
      });
      thread.Start();
    }

    /// <summary>
    /// A duplicate id returns false and keeps the existing text.
    /// </summary>
    public bool AddDanmu(int id, string text)
    {
      if (!DanmuCollection.ContainsKey(id))
      {
        DanmuCollection.Add(id, text);
        return true;
      }

      return false;
    }
  }
}
