/*
 * Fetches a problem's answer statistics from the lesson API and turns them into bar-chart columns
 * for binding. GetProblemResult records the problem type in Sumary and then calls either the
 * choice/poll fetcher or the fill-blank fetcher. Each fetcher takes a non-blocking lock on
 * Collection, clears it, posts the request and fills Sumary and the columns. On failure it sets
 * RequestStatus and shows an error message, but only when that message differs from the last one
 * shown. ResumeErrorRecord resets that record so the same error can be shown again.
 */
using RainData.Properties;
using Rain.Lesson;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// Routed event arguments that only forward the event and its source to the base class.
    /// </summary>
    public class ColumnControlRoutedEventArgs : RoutedEventArgs
    {
        public ColumnControlRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
    public class ColCResManager
    {
        /// <summary>
        /// Holds the correct answer for choice problems: Name is the answer text and Value the
        /// number of correct responses. It stays null for polls, and every option column is then
        /// highlighted.
        /// </summary>
        public ColumnData CompareCol;
        /// <summary>
        /// -1 means no error. The fetchers set -2 when the response cannot be parsed, -3 when the
        /// request fails, and otherwise the status the server reports with a failed result.
        /// </summary>
        internal int RequestStatus = -1;
        public bool HasAnswer;
        /// <summary>
        /// True only for multiple-answer choice problems; it stops single options from showing
        /// precision.
        /// </summary>
        public bool MultiAnswer;
        public bool ShowAnswer;
        public int ProblemID;
        /// <summary>
        /// Totals for the header: members, participants, completions, the problem type and the
        /// "completed x/y" text.
        /// </summary>
        public SumData Sumary;
        /// <summary>
        /// Mirrors ret.OK from the last request that reached the network.
        /// </summary>
        public bool RetOK;
        /// <summary>
        /// Besides holding the columns, this collection is the lock object, which lets both
        /// fetchers share one guard.
        /// </summary>
        public ObservableCollection<ColumnData> Collection = new ObservableCollection<ColumnData>();
        public ColCResManager()
        {           
            // Read once when the object is built, so later changes to the user's setting do not
            // apply to this instance.
            ShowAnswer = Globals.ThisAddIn.ActiveUser.PPT_Config_Data.problem_show_answer;
            Sumary = new SumData();
        }

        /// <summary>
        /// Fills the columns with random numbers: Value is 0 to 98 and Total adds 0 to 8, so Total
        /// is never below Value. It reads Collection[0], so at least one column must exist.
        /// </summary>
        private void SetRandom()
        {            
            var rand = new Random();
            for (var i = 0; i < Collection.Count; i++)
            {
                Collection[i].Value = rand.Next(0, 99);
                Collection[i].Total = (int)Collection[i].Value + rand.Next(0, 9);
            }
            if (CompareCol != null)
            {
                CompareCol.Value = rand.Next(0, 99);
            }
            Sumary.Participants = 99;
            Sumary.Total = Collection[0].Total;
        }

        public void GetProblemResult(int problemid, string problemtype)
        {
            Sumary.ProblemType = problemtype;
            // Problem types not listed here leave every result untouched.
            switch (problemtype)
            {
                case "MultipleChoice":
                case "MultipleChoiceMA":
                case "Polling":
                case "AnonymousPolling":
                    GetProblemMCResult(problemid);
                    break;
                case "FillBlank":
                    GetProblemBResult(problemid);
                    break;
            }
        }

        public void GetProblemMCResult(int problemid)
        {           
            // TryEnter does not wait. If another call holds the lock, this call returns at once
            // and changes nothing.
            if (Monitor.TryEnter(Collection))
            {
                try
                {
                    // The list is cleared before the request, so bound views show no columns while
                    // it runs. It is also cleared when problemid is not positive.
                    Collection.Clear();
                    CompareCol = null;
                    if (problemid > 0)
                    {
                        var user = Globals.ThisAddIn.ActiveUser;
                        var ret = RainClassroom.Utils.PostJSON("/api/lesson_problem_results",
                            new { user_id = user.UserID,
                                auth = user.Auth,
                                version = "1.6",
                                lang = ResourcesManager.CurrentUsedCultureName,
                                problem_id = problemid
                            });
                        RetOK = ret.OK;
                        if (ret.OK)
                        {
                            try
                            {
                                var pr = new ProblemResultsRet();
                                Newtonsoft.Json.JsonConvert.PopulateObject(ret.Response, pr);
                                // A response for a different problem is dropped and the columns
                                // stay empty; finally still releases the lock.
                                if (problemid != pr.ProblemID)
                                {
                                    return;
                                }
                                ProblemID = pr.ProblemID;
                                Sumary.Members = pr.Members;
                                Sumary.Participants = pr.Participants;
                                Sumary.Total = pr.Total;
                                // For Total 12 and Participants 30 this gives the completes text
                                // followed by "12/30".
                                Sumary.TPP = Resources.colcompletes + pr.Total + "/" + pr.Participants;                                
                                Sumary.ShowAnswer = ShowAnswer;
                                if (pr.OK)
                                {                                    
                                    // The column layout follows the type of the problem polled,
                                    // which GetProblemResult recorded.
                                    switch (Sumary.ProblemType)
                                    {
                                        case "MultipleChoice":
                                            MultiAnswer = false;
                                            CompareCol = new ColumnData
                                            {
                                                Name = pr.Answer
                                            };
                                            break;
                                        case "MultipleChoiceMA":
                                            MultiAnswer = true;
                                            CompareCol = new ColumnData
                                            {
                                                Name = pr.Answer,
                                                Value =  pr.RightCount
                                            };
                                            // Adds a column for correct responses ahead of the
                                            // option columns. Its percentage is measured against
                                            // all participants.
                                            var corDummy = new ColumnData { Name = Resources.columnrightlabel, Value = pr.RightCount, HightlightColor = Color.FromArgb(255, 8, 188, 114), VTextColor = Color.FromArgb(255, 155, 155, 155), ColTextColor = Color.FromArgb(255, 8, 188, 114) };
                                            corDummy.Total = Sumary.Participants;
                                            corDummy.ShowPercent = true;
                                            // The correct column is highlighted and shows
                                            // precision only when answers are shown.
                                            if (ShowAnswer) { corDummy.ShowPrecision = true; corDummy.IsHighlight = true; }
                                            corDummy.ShowTotalLayer = false;
                                            corDummy.SingleChar = false;
                                            Collection.Add(corDummy);
                                            break;
                                        case "Polling":
                                        case "AnonymousPolling":
                                            MultiAnswer = false;
                                            break;
                                    }
                                    // Each option becomes a column whose percentage is measured
                                    // against Sumary.Participants.
                                    for (var i = 0; i < pr.Data.Count; i++)
                                    {
                                        var cd = new ColumnData { Name = pr.Data[i].label, Value = pr.Data[i].value, HightlightColor = Color.FromArgb(255, 99, 158, 244), VTextColor = Color.FromArgb(255, 155, 155, 155) };
                                        cd.ShowTotalLayer = false;
                                        cd.Total = Sumary.Participants;
                                        // Contains does a substring match: for answer "AC", the
                                        // options A and C are highlighted. Single-answer problems
                                        // also show precision on the matching option.
                                        if (ShowAnswer && CompareCol!=null && CompareCol.Name.Contains(pr.Data[i].label))
                                        {
                                            cd.IsHighlight = true;
                                            if (!MultiAnswer)
                                            {
                                                cd.ShowPrecision = true;
                                            }
                                        }
                                        else
                                        {
                                            // With no answer column (polls) every option is
                                            // highlighted. If answers are hidden, or the option is
                                            // wrong, it is not highlighted.
                                            if (CompareCol == null)
                                            {
                                                cd.IsHighlight = true;
                                            }
                                            else
                                            {
                                                cd.IsHighlight = false;
                                            }
                                        }
                                        Collection.Add(cd);
                                    }                                    
                                    if (CompareCol != null)
                                    {
                                        // Applies to both choice types, so single-answer problems
                                        // also get the correct count here.
                                        CompareCol.Value = pr.RightCount;
                                    }
                                    // A success clears the error record, so the next failure is
                                    // shown even if its message matches an earlier one.
                                    RequestStatus = -1;
                                    LastErrorMsgForProblemResult = null;
                                }
                                else
                                {
                                    // The message is shown only when it differs, ignoring case,
                                    // from the last one shown, so repeated fetches do not repeat
                                    // the same error.
                                    if (!string.Equals(LastErrorMsgForProblemResult, pr.Msg, StringComparison.OrdinalIgnoreCase))
                                    {
                                        RequestStatus = pr.Status;
                                        LastErrorMsgForProblemResult = pr.Msg;
                                        Globals.ThisAddIn.ShowMessage(LastErrorMsgForProblemResult, null, false, -1);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Every parse failure is logged, even when its message is not
                                // shown again.
                                Globals.ThisAddIn.log("Get Problem Result Error. " + ex.ToString(), Definations.LogLevel.Error);
                                if (!string.Equals(LastErrorMsgForProblemResult, Resources.String_SERVER_ERRORMSG_JSONCONVERTFAILED_GENERAL, StringComparison.OrdinalIgnoreCase))
                                {
                                    RequestStatus = -2;
                                    LastErrorMsgForProblemResult = Resources.String_SERVER_ERRORMSG_JSONCONVERTFAILED_GENERAL;
                                    Globals.ThisAddIn.ShowMessage(LastErrorMsgForProblemResult, null, false, -1);
                                }
                            }
                        }
                        else
                        {
                            if (!string.Equals(LastErrorMsgForProblemResult, Resources.String_SERVER_ERRORMSG_CONNECTFAILED_GENERAL, StringComparison.OrdinalIgnoreCase))
                            {
                                RequestStatus = -3;
                                LastErrorMsgForProblemResult = Resources.String_SERVER_ERRORMSG_CONNECTFAILED_GENERAL;
                                Globals.ThisAddIn.ShowMessage(LastErrorMsgForProblemResult, null, false, -1);
                            }
                        }
                    }
                }
                finally
                {
                    // Runs only on the path where TryEnter succeeded, so the lock is never
                    // released without having been taken.
                    Monitor.Exit(Collection);
                }
            }
        }

        /// <summary>
        /// Follows the same lock, dedupe and status steps as GetProblemMCResult, but reads
        /// fill-blank statistics and leaves CompareCol as it was.
        /// </summary>
        public void GetProblemBResult(int problemid)
        {
            if (Monitor.TryEnter(Collection))
            {
                try
                {
                    Collection.Clear();
                    if (problemid > 0)
                    {
                        var user = Globals.ThisAddIn.ActiveUser;
                        var ret = RainClassroom.Utils.PostJSON("/api/lesson/fill_blank_problem_statistics_pc",
                            new { user_id = user.UserID, auth = user.Auth, version = "1.6", lang=ResourcesManager.CurrentUsedCultureName, problem_id = problemid });
                        RetOK = ret.OK;
                        if (ret.OK)
                        {
                            try
                            {
                                var pr = new BlankResultsRet();
                                Newtonsoft.Json.JsonConvert.PopulateObject(ret.Response, pr);
                                if (problemid != pr.ProblemID)
                                {
                                    return;
                                }
                                ProblemID = pr.ProblemID;
                                Sumary.Members = pr.Members;
                                Sumary.Participants = pr.Participants;
                                Sumary.Total = pr.Total;
                                Sumary.TPP = Resources.colcompletes + pr.Total + "/" + pr.Participants;
                                Sumary.ShowAnswer = ShowAnswer;
                                if (pr.OK)
                                {
                                    MultiAnswer = false;
                                    // The correct-count column is added only when the problem has
                                    // more than one blank.
                                    if (pr.Data.Count > 1)
                                    {
                                        var corDummy = new ColumnData
                                        { Name = Resources.columnrightlabel, Value = pr.RightCount, HightlightColor = Color.FromArgb(255, 8, 188, 114), VTextColor = Color.FromArgb(255, 155, 155, 155), ColTextColor = Color.FromArgb(255, 8, 188, 114) };
                                        corDummy.Total = Sumary.Participants; corDummy.IsHighlight = true; corDummy.ShowPercent = true; corDummy.ShowPrecision = true; corDummy.ShowTotalLayer = false; corDummy.SingleChar = false;
                                        Collection.Add(corDummy);
                                    }
                                    // ElementAt walks the key/value pairs in order, so column
                                    // order follows the order in which Data enumerates them.
                                    for (var i = 0; i < pr.Data.Count; i++)
                                    {
                                        var k = pr.Data.ElementAt(i);
                                        // Each blank's column is named with the label prefix plus
                                        // the blank key, and shows that blank's answer text and
                                        // count.
                                        var cd = new ColumnData { Name = Resources.columnlablename + k.Key, Descript = k.Value.answer, Value = k.Value.count, HightlightColor = Color.FromArgb(255, 99, 158, 244), VTextColor = Color.FromArgb(255, 155, 155, 155) };
                                        // The total here is the count who answered this blank, not
                                        // all participants, so a blank's bar is measured only
                                        // against those who answered it.
                                        cd.Total = k.Value.answered_count; cd.IsHighlight = true; cd.ShowPercent = false; cd.ShowPrecision = false; cd.ShowTotalLayer = false; cd.SingleChar = false;
                                        Collection.Add(cd);
                                    }
                                    RequestStatus = -1;
                                    LastErrorMsgForProblemResult = null;
                                }
                                else
                                {
                                    if (!string.Equals(LastErrorMsgForProblemResult, pr.Msg, StringComparison.OrdinalIgnoreCase))
                                    {
                                        RequestStatus = pr.Status;
                                        LastErrorMsgForProblemResult = pr.Msg;
                                        Globals.ThisAddIn.ShowMessage(LastErrorMsgForProblemResult, null, false, -1);
                                    }
                                }
                            }
                            catch
                            {
                                if (!string.Equals(LastErrorMsgForProblemResult, Resources.String_SERVER_ERRORMSG_JSONCONVERTFAILED_GENERAL, StringComparison.OrdinalIgnoreCase))
                                {
                                    RequestStatus = -2;
                                    LastErrorMsgForProblemResult = Resources.String_SERVER_ERRORMSG_JSONCONVERTFAILED_GENERAL;
                                    Globals.ThisAddIn.ShowMessage(LastErrorMsgForProblemResult, null, false, -1);
                                }
                            }
                        }
                        else
                        {
                            if (!string.Equals(LastErrorMsgForProblemResult, Resources.String_SERVER_ERRORMSG_CONNECTFAILED_GENERAL, StringComparison.OrdinalIgnoreCase))
                            {
                                RequestStatus = -3;
                                LastErrorMsgForProblemResult = Resources.String_SERVER_ERRORMSG_CONNECTFAILED_GENERAL;
                                Globals.ThisAddIn.ShowMessage(LastErrorMsgForProblemResult, null, false, -1);
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(Collection);
                }
            }
        }

        /// <summary>
        /// Last error text shown; both fetchers share it, so one kind's error also suppresses the
        /// same text from the other.
        /// </summary>
        private string LastErrorMsgForProblemResult;
        /// <summary>
        /// Clears the error state, so the next failure shows its message again.
        /// </summary>
        internal void ResumeErrorRecord()
        {
            LastErrorMsgForProblemResult = null;
            RequestStatus = -1;
        }
    }
}
