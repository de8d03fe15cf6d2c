/*
 * Scoring settings for one fill-in blank: its number, score, accepted answers, case sensitivity
 * and fuzzy matching. An instance is built empty with a score of 1, from a QueBlank, or as a copy
 * of another BlankInfo.
 */
using System.Collections.Generic;

namespace Rain.Problem
{
    public class BlankInfo 
    {
        public int Num;

        public float Score;

        public List<string> Answers;

        public bool CaseSensitive;

        public bool FuzzyMatch;

        public BlankInfo()
        {
            Score = 1;
            Answers = new List<string>();
        }

        public BlankInfo(PaperGenerateTool.QueBlank blank) 
        {
            this.Num = blank.Num;
            if (blank.Score > 0)
            {
                this.Score = blank.Score;
            }
            else
            {
                this.Score = 0;
            }
            this.CaseSensitive = blank.CaseSensitive;
            this.FuzzyMatch = blank.FuzzyMatch;
            this.Answers = blank.Answers;
        }

        public BlankInfo(BlankInfo item) {
            Num = item.Num;
            Score = item.Score;
            CaseSensitive = item.CaseSensitive;
            FuzzyMatch = item.FuzzyMatch;
            // Shares the source's Answers list rather than copying it, so edits made through
            // either object show in both.
            Answers = item.Answers;
        }
    }
}
