/*
 * Abstract wrapper that lets the problem panel handle any problem kind through one interface.
 * Subclasses supply the type strings, the answer, the slide and presentation objects, and the
 * drawing steps. BuildProblem turns data into a problem and InitRainProblemData goes the other
 * way, and both rely on SetTypeMarker, AddTipShape and ResetTipShape for the marker and the score
 * tip. The base class keeps the score (rounded to one decimal place), its default, the remark
 * fields, and send and timing state. Slide objects and runtime state are marked JsonIgnore.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using Rain.PPTalk;
using Rain.Data;


namespace Rain.Problem
{
    /// <summary>
    /// 用于包装右侧习题面板的习题对象，解耦现有的具体习题和基础框架。
    /// </summary>
    public abstract class RainProblem
    {
        /// <summary>
        /// 各习题类型（字符串形式）
        /// </summary>
        public const string PROBLEMTYPE_MULTIPLE_CHOICE_SA = "MultipleChoice";

        /// <summary>
        /// These constants are the values a subclass's Type returns, and Type is serialized as is.
        /// </summary>
        public const string PROBLEMTYPE_MULTIPLE_CHOICE_MA = "MultipleChoiceMA";

        public const string PROBLEMTYPE_POLLING = "Polling";

        public const string PROBLEMTYPE_POLLING_ANONYMOUS = "AnonymousPolling";

        public const string PROBLEMTYPE_SUBJECTIVE_QUESTION = "ShortAnswer";

        public const string PROBLEMTYPE_Fill_BLANK = "FillBlank";

        /// <summary>
        /// 问题分值
        /// </summary>
        protected float _score;

        protected RemarkRichBoardBase _remarkRich;

        protected string _remark;

        protected bool _hasRemark;

        /// <summary>
        /// 习题ID
        /// </summary>
        [JsonIgnore]
        public int? ProblemID
        {
            get;
            set;
        }

        /// <summary>
        /// 当前设置的习题分数
        /// </summary>
        public virtual float Score
        {
            get
            {
                return _score;
            }
            set
            {
                // Rounds to one decimal place through Rain.Data.Utils.RoundWithDecimalPlaces. The
                // constructor writes _score directly, so only values assigned later are rounded.
                _score = (float)Rain.Data.Utils.RoundWithDecimalPlaces(value, 1);
            }
        }

        /// <summary>
        /// 习题提交框的相关属性
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public SubmitBase Submit { get; set; }

        /// <summary>
        /// 默认习题分数
        /// </summary>
        public float DefaultScore = 1;

        /// <summary>
        /// 表示习题是否已经下发
        /// </summary>
        [JsonIgnore]
        public bool IsSend
        {
            get;
            set;
        }

        [JsonIgnore]
        public DateTime? EndTime
        {
            get;
            set;
        }

        [JsonIgnore]
        public DateTime? StartTime
        {
            get;
            set;
        }

        [JsonIgnore]
        public bool IsRainCourseware { get; set; }

        /// <summary>
        /// 习题类型，返回值为Problem（见各习题类型值常量）
        /// </summary>
        public abstract String Type
        {
            get;
        }

        /// <summary>
        /// Defaults to Type; subclasses can override it to return a finer tag.
        /// </summary>
        [JsonIgnore]
        public virtual String TypeTag
        {
            get { return Type; }
        }

        [JsonIgnore]
        public abstract String TypeText
        {
            get;
        }

        /// <summary>
        /// Set only by the constructor. The default of 0 is left out of the JSON.
        /// </summary>
        [JsonPropertyAttribute(DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValueAttribute(0)]
        public int LibraryID
        {
            get;
            private set;
        }

        [JsonIgnore]
        public virtual string TipShapeText
        {
            get
            {
                // Puts the score into a resource format string, then removes every ".0" from the
                // whole result, so a whole score formatted as 2.0 shows as 2. The replace works on
                // the entire text, not only on the number.
                return string.Format(RainData.Properties.Resources.String_RAINPROBLEM_TIPSHAPE_GENERAL_TEXTFORMAT, this.Score).Replace(".0", "");
            }
        }

        [DefaultValue(null), JsonPropertyAttribute(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public virtual RemarkRichBoardBase RemarkRich
        {
            get
            {
                return _remarkRich;
            }
            set
            {
                _remarkRich = value;
            }
        }

        [DefaultValue(null), JsonPropertyAttribute(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public virtual String Remark
        {
            get
            {
                return _remark;
            }
            set
            {
                _remark = value;
            }
        }

        /// <summary>
        /// Unlike RemarkRich and Remark, this property sets no DefaultValueHandling, so under
        /// Json.NET's default settings false is still written.
        /// </summary>
        [DefaultValue(false)]
        public virtual bool HasRemark
        {
            get
            {
                return _hasRemark;
            }
            set
            {
                _hasRemark = value;
            }
        }

        [JsonIgnore]
        public virtual String DefaultBodyText
        {
            get
            {
                return RainData.Properties.Resources.String_RAINPROBLEM_BODY_GENERAL_TEXT;
            }
        }

        [JsonIgnore]
        public virtual string DefaultRemarkText
        {
            get
            {
                return RainData.Properties.Resources.String_RAINPROBLEM_BODY_REMARK_TEXT;
            }
        }

        [JsonIgnore]
        public virtual string SubmitText
        {
            get
            {
                return RainData.Properties.Resources.String_RAINPROBLEM_SUBMIT_GENERAL_TEXT;
            }
        }

        /// <summary>
        /// 是否显示习题提交框，当习题不使用题面中的点击提交时可设置为true
        /// </summary>
        [JsonIgnore]
        public abstract bool ShowSubmit
        {
            get;
        }

        /// <summary>
        /// 习题是否有可以统计的答案（选择、判断、投票习题等，不可统计的必须返回nullable)
        /// </summary>
        [JsonIgnore]
        public abstract Nullable<bool> HasCountableAnswers
        {
            get;
        }

        /// <summary>
        /// 正确答案
        /// </summary>
        public abstract String Answer
        {
            get;
        }


        /// <summary>
        /// 可以加在PPTSlideEx上面的SlideEx，字类其他类型来
        /// </summary>
        [JsonIgnore]
        public abstract Object ProblemSlide
        {
            get;
        }

        [JsonIgnore]
        public Object LessonSlide { get; set; }

        /// <summary>
        /// 底层PPT或Pres对象
        /// </summary>
        [JsonIgnore]
        public abstract Object Pres
        {
            get;
        }

        /// <summary>
        /// 数据转RainProblem接口
        /// </summary>
        public abstract void BuildProblem(bool strict, ref String warningMsg);

        /// <summary>
        /// 初始化数据（RainProblem转数据接口）
        /// </summary>
        public abstract void InitRainProblemData();

        /// <summary>
        /// 在ProblemDex中新增一页Slide，留给AddTipShape作为画布
        /// </summary>
        public abstract void NewProblemSlide();

        /// <summary>
        /// 类型标记，一般为习题上左边的提示文字 “单选” ，供BuildProblem和InitRainProblemData两可视化方法调用
        /// </summary>
        public abstract void SetTypeMarker();

        /// <summary>
        /// 添加右下角的分数提示，供BuildProblem和InitRainProblemData两可视化方法调用
        /// </summary>
        public abstract void AddTipShape(string tip);

        public abstract void SetTip(string tip);

        public virtual void ShowCorrectAnswer()
        {
            CorrectAnswerShown = true;
        }

        public virtual void HideCorrectAnswer()
        {
            CorrectAnswerShown = false;
        }

        /// <summary>
        /// 重置分值为默认值
        /// </summary>
        public void ResetScore()
        {
            // Goes through the Score setter, so the default is rounded to one decimal place. The
            // tip shape is not redrawn here.
            Score = DefaultScore;
        }

        /// <summary>
        /// 重置右下角的分数提示，供BuildProblem、InitRainProblemData和SetScore接口调用
        /// </summary>
        public abstract void ResetTipShape();

        /// <summary>
        /// 删除习题提示框
        /// </summary>
        public abstract void DeleteTipShape();

        /// <summary>
        /// 添加习题批注的批注框以及垫图页
        /// </summary>
        public abstract void SetRemarkRich();

        public abstract bool ContainRemarkShape(int shapeID);

        public abstract ShapeBase GetRemarkShape(int shapeID);

        public abstract void AddRemark();

        public abstract void ScrolltoRemark();

        public abstract void ScrollBack();

        public abstract void HideRemarks();

        /// <summary>
        /// 检查当前文本框是否为默认填入的 “单项选择题/判断题”
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool IsDefaultBodyText(String text)
        {
            // Exact, case-sensitive comparison with the current resource text, so a default text
            // entered under the previous language no longer matches after a culture change.
            return text == this.DefaultBodyText;
        }

        /// <summary>
        /// 检查当前文本框是否为默认填入的 “可以添加习题批注”
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool IsDefaultRemarkText(String text)
        {
            return text == this.DefaultRemarkText;
        }

        /// <summary>
        /// Starts true. The base ShowCorrectAnswer and HideCorrectAnswer only flip this flag, and
        /// overrides decide what is actually drawn.
        /// </summary>
        [JsonIgnore]
        protected bool CorrectAnswerShown = true;
        /// <summary>
        /// Sets both the current and the default score from the argument without rounding, so a
        /// problem created with 2.25 holds 2.25 until Score is next assigned.
        /// </summary>
        public RainProblem(float score = 1, int libraryID = 0)
        {
            this.LibraryID = libraryID;
            this._score = score;
            this.DefaultScore = score;
        }
    }
}
