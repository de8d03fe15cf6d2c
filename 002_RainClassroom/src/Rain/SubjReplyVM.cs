/*
 * Copies a SubjQuesReplyInfo reply's ID, picture and text flags onto the inherited view state, and
 * resets zoom, rotation and offsets to their defaults. SetModel and ClearStatus write the same six
 * reset values, so a change to the default view must be made in both places.
 */
using System;
using RainClassroom;

namespace Rain
{
    /// 简易习题回复显示VM
    /// <summary>
    /// 填补此抽象类与具体类之间的间隔，方便进一步继承
    /// </summary>
    public class SubjReplyVM : PicTextVM
    {
        /// 根据model设置VM
        /// <summary>
        /// 根据model设置VM
        /// </summary>
        /// <param name="item"></param>
        public void SetModel(SubjQuesReplyInfo item)
        {
            this.ID = item.ID;
            // HasPic depends only on whether Pic has a picture extension, and the picture starts
            // out shown whenever one exists.
            this.HasPic = RainClassroom.Utils.ContainsPicExtension(item.Pic);
            this.ShowPic = this.HasPic;
            this.HasText = !String.IsNullOrEmpty(item.Content);
            //重置显示状态
            this.ZoomScale = 1;
            this.RotateAngle = 0;
            this.MinScaleEnable = true;
            this.MaxScaleEnable = true;
            this.TranslateX = 0;
            this.TranslateY = 0;
            // A reply already marked as sent cannot be sent again.
            this.SendEnable = !item.IsSend;
        }

        /// 重置显示状态
        /// <summary>
        /// 重置显示状态
        /// </summary>
        public void ClearStatus()
        {
            this.ZoomScale = 1;
            this.RotateAngle = 0;
            this.MinScaleEnable = true;
            this.MaxScaleEnable = true;
            this.TranslateX = 0;
            this.TranslateY = 0;
        }
    }
}
