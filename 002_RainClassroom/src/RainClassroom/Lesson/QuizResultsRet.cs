/*
 * Quiz score distribution turned into several display forms. Each entry of Data is a score bucket
 * with from, to and count. The methods walk Data in the same order to build an index list,
 * label/count pairs, show rows and pie segments. Every label comes from the same format string,
 * String_RESULTS_QUIZ_SCORERANGE, filled with the bucket's from and to.
 */
using Newtonsoft.Json;
using Rain.Data;
using Rain.Data.Lesson;
using Rain.PieControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace RainClassroom.Lesson
{
    public class QuizResultsRet : QuizResultsRetBase
    {
        public int Participants { get; set; }
        public bool HasScore { get; set; }
        public bool IsFinished { get; set; }
        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public string Deadline { get; set; }
        public string PublishTime { get; set; }

        /// <summary>
        /// Indexes 0 to Data.Count - 1, the same values GetQuizShowList puts in Index; the list is
        /// empty when Data is empty.
        /// </summary>
        public List<int> GetIndexList()
        {
            List<int> list = new List<int>();
            for (int i = 0; i < this.Data.Count; ++i)
            {
                list.Add(i);
            }
            return list;
        }
        public List<KeyValuePair<string, int>> GetValueList()
        {
            List<KeyValuePair<string, int>> valueList = new List<KeyValuePair<string, int>>();
            foreach (var qrd in this.Data)
            {
                valueList.Add(new KeyValuePair<string, int>(string.Format(RainData.Properties.Resources.String_RESULTS_QUIZ_SCORERANGE, qrd.from, qrd.to), qrd.count));
            }
            return valueList;
        }
        public List<QuizShowData> GetQuizShowList()
        {
            List<QuizShowData> qsdList = new List<QuizShowData>();
            for (int i = 0; i < this.Data.Count; ++i)
            {
                var qrd = this.Data[i];
                QuizShowData qsd = new QuizShowData();
                qsd.Name = string.Format(RainData.Properties.Resources.String_RESULTS_QUIZ_SCORERANGE, qrd.from, qrd.to);
                qsd.Num = qrd.count;
                qsd.Index = i;
                qsdList.Add(qsd);
            }
            return qsdList;
        }
        public PieDataCollection<PieSegment> GetCollection()
        {
            PieDataCollection<PieSegment> c = new PieDataCollection<PieSegment>();
            c.CollectionName = "";
            // Total is reset and summed here, so it holds the sum of counts only after this method
            // has run; buckets with counts 3, 5 and 2 give Total 10.
            this.Total = 0;
            for (int i = 0; i < this.Data.Count; ++i)
            {
                var qrd = this.Data[i];
                PieSegment segment = new PieSegment();
                segment.Name = string.Format(RainData.Properties.Resources.String_RESULTS_QUIZ_SCORERANGE, qrd.from, qrd.to);
                segment.Value = qrd.count;
                this.Total += qrd.count;
                // Colors cycle through five entries of PieColors, so the sixth bucket reuses the
                // first bucket's color and the seventh the second's.
                segment.Color = (Color)ColorConverter.ConvertFromString(PieColors[i % 5]);
                c.Add(segment);
            }
            return c;
        }
    }
    /// <summary>
    /// Observable collection of pie segments with a name; GetCollection sets the name to an empty
    /// string.
    /// </summary>
    public class PieDataCollection<T> : System.Collections.ObjectModel.ObservableCollection<T> where T : PieSegment
    {
        public string CollectionName { get; set; }
    };
}
