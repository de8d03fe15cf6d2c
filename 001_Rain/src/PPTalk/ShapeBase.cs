/*
 * Describes one shape taken from a presentation slide as data for upload: size, position,
 * rotation, layer order, IDs, media flags and an optional hyperlink. Json.NET serializes the
 * public properties. URL, Html and FontSize are omitted while null, Hyperlink is omitted when
 * null, and SlideIndex and LocalPath are never written. Export is the extension point: the base
 * version writes nothing and returns false, and subclasses that can produce a picture override it.
 */
using Newtonsoft.Json;
using System;



namespace Rain.PPTalk
{
    public class ShapeBase :IUploadable
    {
        /// <summary>
        /// 序号为此值时形状会自动隐藏
        /// </summary>
        public const int INDEX_INFO_HIDDEN = -1;
        /// <summary>
        /// 类型
        /// </summary>
        public String Type
        {
            get;
            set;
        }
        /// <summary>
        /// 宽度
        /// </summary>
        public float Width
        {
            get;
            set;
        }
        /// <summary>
        /// 高度
        /// </summary>
        public float Height
        {
            get;
            set;
        }

        public float Left
        {
            get;
            set;
        }

        public float Top
        {
            get;
            set;
        }
        /// <summary>
        /// 图层中置顶的置序号
        /// </summary>
        public int ZOrderPosition
        {
            get;
            set;
        }
        /// <summary>
        /// 上传图片的URL
        /// </summary>
        [JsonPropertyAttribute(DefaultValueHandling = DefaultValueHandling.Ignore), System.ComponentModel.DefaultValueAttribute(null)]
        public String URL
        {
            get;
            set;
        }
        /// <summary>
        /// Html内容, 用来定位思维导图
        /// </summary>
        [JsonPropertyAttribute(DefaultValueHandling = DefaultValueHandling.Ignore), System.ComponentModel.DefaultValueAttribute(null)]
        public String Html
        {
            get;
            set;
        }
        /// <summary>
        /// ID
        /// </summary>
        public int ID
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable so that a shape without a font size drops the field: DefaultValue(null)
        /// combined with DefaultValueHandling.Ignore leaves it out of the JSON while unset.
        /// </summary>
        [JsonPropertyAttribute(DefaultValueHandling = DefaultValueHandling.Ignore), System.ComponentModel.DefaultValueAttribute(null)]
        public float? FontSize
        {
            get;
            set;
        }
        /// <summary>
        /// 形状所处幻灯片的序号
        /// </summary>
        [JsonIgnore]
        public int SlideIndex
        {
            get;
            set;
        }
        /// <summary>
        /// 是否有超链接
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Hyperlink Hyperlink
        {
            get;
            set;
        }
        /// <summary>
        /// 本地路径
        /// </summary>
        [JsonIgnore]
        public string LocalPath
        {
            get;
            set;
        }
        /// <summary>
        /// 旋转的角度
        /// </summary>
        public float Rotation
        {
            get;
            set;
        }

        /// <summary>
        /// 媒体类型: 慕课视频, 音频, 视频
        /// </summary>
        public bool IsMOOC { get; set; }

        /// <summary>
        /// IsMOOC, IsXTAudio and IsVideo are independent bools, so nothing in this class keeps more
        /// than one of them from being true at once.
        /// </summary>
        public bool IsXTAudio { get; set; }

        public bool IsVideo { get; set; }

        /// <summary>
        /// 演示文稿中的形状类型与ID (16 为媒体)
        /// </summary>
        public int PPTShapeType { get; set; }

        /// <summary>
        /// Shape ID from the presentation, held separately from ID; both are serialized.
        /// </summary>
        public int PPTShapeId { get; set; }

        /// <summary>
        /// 离开了base，颗粒度太细，放在下级的类内，对应云端的字段放在下级类中作为属性
        /// </summary>
        /// <param name="path"></param>
        private void ExportPic(String path)
        {
        }

        /// <summary>
        /// 插图导出
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual Boolean Export(String path)
        {
            // The base class has no picture to write, so callers should read false as nothing
            // exported. Derived shapes that can render themselves override this method.
            return false;
        }


    }
}
