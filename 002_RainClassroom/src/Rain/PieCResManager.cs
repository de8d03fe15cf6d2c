using RainData.Properties;
using Rain.PieControls;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using RainClassroom;
using RainClassroom.Lesson;

namespace Rain
{
    /// <summary>
    /// Fetches the score distribution of the quiz QuizID: Collection holds it as pie slices,
    /// ColCollection as columns. RequestStatus is -1 on success, -2 when the JSON cannot be read,
    /// -3 on a connection failure, or the server's own status, as in ColCResManager.
    /// </summary>
    public class PieCResManager
    {
        public int QuizID;
        internal int RequestStatus = -1;
        public bool HasScore;
        public bool NoTurnin;
        public bool IsQuizFinished;
        public bool Failed;
        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss", as the server sends them.
        /// </summary>
        public string Deadline;
        public string PublishTime;
        public DateTime LocalPublishTime;
        public SumData Sumary = new SumData();
        public PieDataCollection<PieSegment> Collection = new PieDataCollection<PieSegment>();
        public ObservableCollection<ColumnData> ColCollection = new ObservableCollection<ColumnData>();
        private readonly object fetching = new object();
        private string LastErrorMsgForQuizResult;

        /// <summary>
        /// A call that finds another fetch running is skipped, not queued. Collections are
        /// replaced, not refilled, so the charts bound to the old ones are not changed off their
        /// thread.
        /// </summary>
        public void GetQuizResult()
        {
            if (!Monitor.TryEnter(fetching))
            {
                return;
            }
            try
            {
                var user = Globals.ThisAddIn.ActiveUser;
                var ret = RainClassroom.Utils.PostJSON("/api/quiz/quiz_result_pc",
                    new
                    {
                        user_id = user.UserID,
                        auth = user.Auth,
                        version = "1.6",
                        language = ResourcesManager.CurrentUsedCultureName,
                        quiz_id = QuizID
                    });
                string error = null;
                if (!ret.OK)
                {
                    RequestStatus = -3;
                    error = Resources.String_SERVER_ERRORMSG_CONNECTFAILED_GENERAL;
                }
                else
                {
                    try
                    {
                        var qr = new QuizResultsRet();
                        Newtonsoft.Json.JsonConvert.PopulateObject(ret.Response, qr);
                        if (qr.OK)
                        {
                            Collection = qr.GetCollection();
                            ColCollection = new ObservableCollection<ColumnData>(Collection.Select(s => new ColumnData
                            {
                                Name = s.Name,
                                Value = s.Value,
                                Total = qr.Total,
                                HightlightColor = s.Color,
                                VTextColor = Color.FromArgb(255, 155, 155, 155),
                                IsHighlight = true,
                                ShowPercent = true
                            }));
                            Sumary.Participants = qr.Total;
                            Sumary.Total = qr.Total;
                            Sumary.Members = qr.Participants;
                            Sumary.TPP = Resources.colcompletes + qr.Total + "/" + qr.Participants;
                            HasScore = qr.HasScore;
                            NoTurnin = qr.Total == 0;
                            IsQuizFinished = qr.IsFinished;
                            Deadline = qr.Deadline;
                            PublishTime = qr.PublishTime;
                            DateTime.TryParseExact(PublishTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out LocalPublishTime);
                            Failed = false;
                            RequestStatus = -1;
                            LastErrorMsgForQuizResult = null;
                            return;
                        }
                        RequestStatus = qr.Status;
                        error = qr.Msg;
                    }
                    catch (Exception ex)
                    {
                        Globals.ThisAddIn.log("Get Quiz Result Error. " + ex.ToString(), Definations.LogLevel.Error);
                        RequestStatus = -2;
                        error = Resources.String_SERVER_ERRORMSG_JSONCONVERTFAILED_GENERAL;
                    }
                }
                Failed = true;
                // Repeated polling with the same error does not raise repeated popups.
                if (!string.Equals(LastErrorMsgForQuizResult, error, StringComparison.OrdinalIgnoreCase))
                {
                    LastErrorMsgForQuizResult = error;
                    Globals.ThisAddIn.ShowMessage(error, null, false, -1);
                }
            }
            finally
            {
                Monitor.Exit(fetching);
            }
        }

        /// <summary>
        /// Clears the remembered error so that the next identical failure is shown again.
        /// </summary>
        internal void ResumeErrorRecord()
        {
            LastErrorMsgForQuizResult = null;
            RequestStatus = -1;
        }
    }
}
