using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// The lesson the add-in has started: its classroom, QR code and invitation, and the identity
    /// the teacher teaches it under.
    /// </summary>
    public class RainLessonBase
    {
        public RainLessonBase(string title, int id, int classroomID, string qrCodeUrl, string inviteCode, string qrCodeText, int clone, IList<int> cloneClasses)
        {
            Title = title;
            ID = id;
            ClassroomID = classroomID;
            QRCodeURL = qrCodeUrl;
            InviteCode = inviteCode;
            QRCodeText = qrCodeText;
            Clone = clone;
            CloneClasses = cloneClasses;
        }

        public string Title { get; set; }

        public int ID { get; set; }

        public int ClassroomID { get; set; }

        public string QRCodeURL { get; set; }

        public string InviteCode { get; set; }

        public string QRCodeText { get; set; }

        public int Clone { get; set; }

        public IList<int> CloneClasses { get; set; }

        public bool DanmuOn { get; set; }

        public virtual string IdentityId { get; set; }

        public virtual string IdentityName { get; set; }

        public virtual string IdentityAvatar { get; set; }

        [JsonIgnore]
        public virtual Image IdentityAvatarImage { get; set; }
    }
}
