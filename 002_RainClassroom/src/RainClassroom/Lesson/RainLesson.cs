/*
 * Lesson model that adds helper objects left out of serialization and lets identity properties
 * fall back to the logged-in user. Identity id and name use the base value when it is set.
 * Otherwise they use the active user's value when logged in, and otherwise an empty string. The
 * avatar image follows its own chain: the stored image first, then the active user's image when no
 * avatar URL is set, then a bundled default.
 */
using Rain.Data.Lesson;
using System;
using System.Collections.Generic;
using System.Net;
using System.Drawing;
using System.IO;
using Rain.PieControls;
using Rain;
using Newtonsoft.Json;

namespace RainClassroom.Lesson
{
    public class RainLesson : RainLessonBase
    {
        /// <summary>
        /// These helpers are marked JsonIgnore so they are left out when the lesson is serialized.
        /// </summary>
        [JsonIgnore]
        public PostManager PM { get; set; }
        [JsonIgnore]
        public DanmuManager DM { get; set; }
        [JsonIgnore]
        public PieCResManager PCRM { get; set; }
        [JsonIgnore]
        public QRcodeVM QRCVM { get; set; }
        [JsonIgnore]
        public GroupManager GM { get; set; }

        public override string IdentityId
        {
            get
            {
                string id = base.IdentityId;
                if(string.IsNullOrEmpty(id))
                {
                    id = Globals.ThisAddIn.IsLogin ? Globals.ThisAddIn.ActiveUser.UserID.ToString() : "";
                }
                return id;
            }
            set
            {
                base.IdentityId = value;
            }
        }
        public override string IdentityName
        {
            get
            {
                string name = base.IdentityName;
                if (string.IsNullOrEmpty(name))
                {
                    name = Globals.ThisAddIn.IsLogin ? Globals.ThisAddIn.ActiveUser.Name : "";
                }
                return name;
            }
            set
            {
                base.IdentityName = value;
            }
        }
        /// <summary>
        /// A different URL drops the stored image, so the getter falls back until a new image is
        /// stored; setting the same URL keeps it. The comparison goes through the getter, which
        /// returns the base value.
        /// </summary>
        public override string IdentityAvatar
        {
            get
            {
                return base.IdentityAvatar;
            }
            set
            {
                if (!string.Equals(IdentityAvatar, value))
                {
                    this.IdentityAvatarImage = null;
                    base.IdentityAvatar = value;
                }
            }
        }
        /// <summary>
        /// PostManager gets the lesson id and GroupManager the classroom id; this constructor
        /// leaves PCRM unset.
        /// </summary>
        public RainLesson(string title, int id,int classroomID, string qrCodeUrl, string inviteCode, string qrCodeText, int clone, IList<int> cloneClasses) : base(title, id,classroomID, qrCodeUrl, inviteCode, qrCodeText, clone, cloneClasses)
        {
            this.PM = new PostManager(id);
            this.DM = new DanmuManager();
            QRCVM = new QRcodeVM();
            GM = new GroupManager(classroomID);
        }

        /// <summary>
        /// Download callback. Reading e.Result throws when the download failed or was cancelled;
        /// the empty catch then leaves the image as it was. An empty result is ignored too.
        /// </summary>
        private void Wc_DownloadDataCompleted(object sender, System.Net.DownloadDataCompletedEventArgs e)
        {
            try
            {
                if(e.Result != null && e.Result.Length > 0)
                {
                    // The bitmap reads its stream for as long as it lives: the stream stays open.
                    this.IdentityAvatarImage = new Bitmap(new MemoryStream(e.Result));
                }
            }
            catch
            {}
        }

        /// <summary>
        /// When an avatar URL is set but no image has been stored yet, the getter returns the
        /// default image rather than the user's own.
        /// </summary>
        public override Image IdentityAvatarImage
        {
            get
            {
                Image img = base.IdentityAvatarImage;
                if (img == null)
                {
                    if (string.IsNullOrEmpty(base.IdentityAvatar) && Globals.ThisAddIn.IsLogin && Globals.ThisAddIn.ActiveUser.avatarImage != null)
                    {
                        img = Globals.ThisAddIn.ActiveUser.avatarImage;
                    }
                    else
                    {
                        img = RainData.Properties.Resources.default_64x;
                    }
                }
                return img;
            }
            set
            {
                base.IdentityAvatarImage = value;
            }
        }
    }
}
