/*
 * Response types for a lesson token reply. The wrapper starts with code 0 and a non-null, empty
 * LessonTokenRet. That object's token, identity id, name and avatar are read from the JSON keys
 * shown and start as null.
 */
using Newtonsoft.Json;
using Rain.Data;
using Rain.Data.Lesson;

namespace RainClassroom.Interaction
{
    public class GetLessonTokenRet : RainRet_V3
    {
        public LessonTokenRet data { get; set; }

        public GetLessonTokenRet()
        {
            this.code = 0;
            this.data = new LessonTokenRet();
        }
    }

    public class LessonTokenRet
    {
        [JsonProperty("jwtToken")]
        public string Token { get; set; }
        
        [JsonProperty("identityId")]
        public string IdentityId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        public LessonTokenRet()
        {
            this.Token = null;
            this.IdentityId = null;
            this.Name = null;
            this.Avatar = null;
        }
    }
}
