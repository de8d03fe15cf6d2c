/*
 * Holds a hyperlink found in slide text as JSON data. It keeps the link's target (an address, or a
 * slide given by ID, index and description), the text it sits in, and the rectangles that text
 * covers. Each rectangle is a Bound with a size, a position and an optional font size. Null
 * properties are left out of the JSON. Equality looks only at the target, so links in different
 * text or at different places count as equal when they point to the same address and slide.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Rain.PPTalk;

namespace Rain.PPTalk
{
    /// <summary>
    /// 超链接
    /// </summary>
    public class Hyperlink: IEquatable<Hyperlink>
    {
        /// <summary>
        /// 链接涉及的文本列表，可能跨越多行，一般到最后一行会自动进行文本换行，故该属性只是做冗余保存。
        /// PPT端提供的数据结构没有换行后文本块的位置设置的API，导致换行后无法准确计算出文本文本块的位置。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Bound> Bounds { get; set; }

        /// <summary>
        /// 超链接所在的文本
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String TextToDisplay { get; set; }

        /// <summary>
        /// 超链接的地址
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String Address { get; set; }

        /// <summary>
        /// 关联Slide的ID
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? SlideId { get; set; }
        /// <summary>
        /// 关联Slide的序号
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? SlideIndex { get; set; }

        /// <summary>
        /// 关联Slide的描述文本
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String SlideDes { get; set; }

        /// <summary>
        /// Compares Address, SlideId, SlideIndex and SlideDes and ignores TextToDisplay and Bounds.
        /// </summary>
        public bool Equals(Hyperlink other)
        {
            if (other == null) return false;
            // String and nullable-int == treats two nulls as a match, so two links with Address
            // null and SlideId 5 on both sides are equal.
            if ((this.Address == other.Address) && (this.SlideId == other.SlideId) && (this.SlideIndex == other.SlideIndex) && (this.SlideDes == other.SlideDes))
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// 矩形
    /// </summary>
    public class Bound
    {
        /// <summary>
        /// 字体大小
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? FontSize { get; set; }

        /// <summary>
        /// 矩形宽度
        /// </summary>
        public float Width { get; set; }

        /// <summary>
        /// 矩形高度
        /// </summary>
        public float Height { get; set; }

        /// <summary>
        /// 矩形距离左侧距离
        /// </summary>
        public float Left { get; set; }

        /// <summary>
        /// 矩形距离顶部距离
        /// </summary>
        public float Top { get; set; }
    }
}
