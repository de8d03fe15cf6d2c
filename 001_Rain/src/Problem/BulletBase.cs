/*
 * Label and box, in millimetres, of a problem element, exposed as virtual properties that
 * subclasses can override. Each box value is stored as a nullable float in the old-format fields.
 * A getter reports an unset value as 0, and once a value is set through a setter it can no longer
 * become null through these properties. IsRainCourseware is not serialized.
 */
using System;
using Newtonsoft.Json;
using Rain.PPTalk;

namespace Rain.Problem
{
    public class BulletBase
    {
        //旧格式数据位置信息
        protected string _label;

        /// <summary>
        /// Null means the old data gave no width; the Width getter cannot tell this apart from a
        /// real 0.
        /// </summary>
        protected Nullable<float> _width;

        protected Nullable<float> _height;

        protected Nullable<float> _top;

        protected Nullable<float> _left;

        /// <summary>
        /// 标签
        /// </summary>
        public virtual string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        /// <summary>
        /// 毫米为单位的宽度
        /// </summary>
        public virtual float Width
        {
            get
            {
                // Returning 0 for an unset width keeps the serialized value a plain number;
                // Height, Left and Top follow the same rule.
                if (_width == null)
                {
                    return 0;
                }
                else
                {
                    return (float)_width;
                }
            }
            set
            {
                _width = value;
            }
        }

        /// <summary>
        /// 毫米为单位的高度
        /// </summary>
        public virtual float Height
        {
            get
            {
                if (_height == null)
                {
                    return 0;
                }
                else
                {
                    return (float)_height;
                }
            }
            set
            {
                _height = value;
            }
        }

        /// <summary>
        /// 距左边缘的毫米距离
        /// </summary>
        public virtual float Left
        {
            get
            {
                if (_left == null)
                {
                    return 0;
                }
                else
                {
                    return (float)_left;
                }
            }
            set
            {
                _left = value;
            }
        }

        /// <summary>
        /// 距上边缘的毫米距离
        /// </summary>
        public virtual float Top
        {
            get
            {
                if (_top == null)
                {
                    return 0;
                }
                else
                {
                    return (float)_top;
                }
            }
            set
            {
                _top = value;
            }
        }

        /// <summary>
        /// Runtime flag only, kept out of the JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsRainCourseware { get; set; }
    }
}
