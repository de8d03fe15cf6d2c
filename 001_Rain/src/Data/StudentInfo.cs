using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace Rain.Data
{
    /// <summary>
    /// A student of the lesson, as the server sends it (sign-in, roll call, meeting members).
    /// </summary>
    public class StudentInfo
    {
        public int UID { get; set; }

        public string Name { get; set; }

        public string SID { get; set; }

        public string Avatar { get; set; }

        public bool Video { get; set; }

        public bool Audio { get; set; }

        public uint MeetingUID { get; set; }

        // Kept as object so that the type loads where WPF is missing (Mono).
        private object _avatarImage;

        /// <summary>
        /// Loaded from Avatar on first use; null when there is no usable address.
        /// </summary>
        [JsonIgnore]
        public ImageSource AvatarImage
        {
            get
            {
                if (_avatarImage == null && !string.IsNullOrEmpty(Avatar))
                {
                    try
                    {
                        _avatarImage = new BitmapImage(new Uri(Avatar));
                    }
                    catch
                    {
                    }
                }
                return (ImageSource)_avatarImage;
            }
        }
    }
}
