/*
 * Box of a problem's submit control, with size and position as virtual properties that subclasses
 * can override. Each dimension is stored as a nullable float and reads as 0 until set. Text is
 * kept out of the JSON. SetPropertiesForJsonSerialize does nothing here. It is a hook subclasses
 * can override to adjust fields before serialization, and its clear flag means whatever they make
 * it mean.
 */
using System;
using Newtonsoft.Json;
using Rain.PPTalk;

namespace Rain.Problem
{
    public class SubmitBase
    {
        protected Nullable<float> _width;

        protected Nullable<float> _height;

        protected Nullable<float> _top;

        protected Nullable<float> _left;

        /// <summary>
        /// Excluded from the JSON; only the box values of this class are serialized.
        /// </summary>
        [JsonIgnore]
        public virtual String Text
        {
            get;
            set;
        }

        public virtual float Width
        {
            get
            {
                // Unset reads as 0, so an unset width and a width of 0 look the same to callers.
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

        public virtual void SetPropertiesForJsonSerialize(bool clear = false) { }
    }
}
