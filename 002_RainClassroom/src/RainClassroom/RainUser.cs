using System.IO;
using Newtonsoft.Json;

namespace RainClassroom
{
    /// <summary>
    /// The signed-in teacher, filled from the add-in's login data.
    /// </summary>
    public class RainUser
    {
        public int UserID { get; set; }

        public string Auth { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// URL of the avatar; avatarImage holds it once downloaded.
        /// </summary>
        public string Avatar { get; set; }

        [JsonIgnore]
        public System.Drawing.Image avatarImage { get; set; }

        /// <summary>
        /// Temp PNG of avatarImage handed to the add-ins (App.GetAvaterPath).
        /// </summary>
        [JsonIgnore]
        public string avatarLocalPath { get; set; }

        [JsonIgnore]
        public MeetingManager MM { get; } = new MeetingManager();

        [JsonIgnore]
        public PaperQuizManager PM { get; }

        public PPTConfigData PPT_Config_Data { get; set; } = new PPTConfigData();

        public RainUser()
        {
            PM = new PaperQuizManager(this);
        }

        [JsonIgnore]
        public bool IsLogined
        {
            get { return UserID > 0 && !string.IsNullOrEmpty(Auth); }
        }

        /// <summary>
        /// Takes the fields of the login JSON. A new avatar URL drops the old image and downloads
        /// the new one.
        /// </summary>
        public void update(string json)
        {
            string avatar = Avatar;
            JsonConvert.PopulateObject(json, this);
            if (avatar != Avatar || avatarImage == null)
            {
                ClearAvatar();
                Globals.ThisAddIn.TryGetAvatar(this);
            }
        }

        public void Logout()
        {
            UserID = 0;
            Auth = null;
            Name = null;
            Avatar = null;
            ClearAvatar();
        }

        private void ClearAvatar()
        {
            avatarImage = null;
            try
            {
                if (!string.IsNullOrEmpty(avatarLocalPath) && File.Exists(avatarLocalPath))
                {
                    File.Delete(avatarLocalPath);
                }
            }
            catch
            { }
            avatarLocalPath = null;
        }
    }
}
