/*
 * Holds the state of one classroom problem: its ID, type, answer, bullets, submission and remark
 * data. JSON attributes decide what is serialized: timing and send flags and the manager
 * references are left out, and a null Submit or RemarkD is omitted. HasCountableAnswers is worked
 * out from Type unless a value has been set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Rain.Problem;
using Rain;
using Rain.PPTalk;

namespace RainClassroom.Problem
{
    public class RainProblem
    {
        public int? ProblemID;


        #region 新版问题模块
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public SubmitBase Submit { set; get; }
        [JsonIgnore]
        public bool IsSend { set; get; }
        /// <summary>
        /// 是否支持分组
        /// </summary>
        [JsonIgnore]
        public bool HasGroup { get; set; }
        [JsonIgnore]
        public bool RemarkSend { set; get; }
        [JsonIgnore]
        public DateTime? EndTime { set; get; }
        [JsonIgnore]
        public DateTime? StartTime { set; get; }
        /// <summary>
        /// Null means no explicit value, so the getter falls back to deriving one from Type.
        /// </summary>
        private bool? _hasCountableAnswers;
        [JsonIgnore]
        public bool? HasCountableAnswers
        {
            get
            {
                // A value that was set, even false, takes precedence over the type-based default.
                if (_hasCountableAnswers.HasValue)
                {
                    return _hasCountableAnswers;
                }
                // For example, "Polling" gives true and "FillBlank" gives false; any other or null
                // Type yields null.
                switch (this.Type)
                {
                    case "MultipleChoice":
                    case "MultipleChoiceMA":
                    case "Polling":
                    case "AnonymousPolling":
                        return true;
                    case "ShortAnswer":
                    case "FillBlank":
                        return false;
                }
                return null;
            }
            set
            {
                // Assigning null brings back the type-derived value.
                _hasCountableAnswers = value;
            }
        }

        public string Answer;
        public string Type;

        public List<BulletBase> Bullets = new List<BulletBase>();
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Rain.PPTalk.RemarkLocal RemarkD;
        [JsonIgnore]
        internal ColCResManager RM = null;
        
        [JsonIgnore]
        internal Rain.SubjQuesManager SQM = null;

        #endregion
    }
}
