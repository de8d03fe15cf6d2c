/*
 * Checks the closed-mask message. Serialized through JObject, it carries the action name, lesson
 * id, mask name and message id as JSON fields.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace RainClassroom.Tests
{
    // Messages to the classroom server: the closed-mask message every overlay panel sends.
    public class RainProtocolTests
    {
        [Fact]
        public void ClosedMaskIsAnActionMessage()
        {
            JObject m = JObject.FromObject(RainProtocol.ClosedMask(12, 5, "danmu"));
            Assert.Equal("closedmask", (string)m["action"]);
            Assert.Equal(12, (int)m["lessonid"]);
            Assert.Equal("danmu", (string)m["mask"]);
            Assert.Equal(5, (int)m["msgid"]);
            // A null message id still produces an msgid field, which holds JSON null instead of
            // being dropped.
            Assert.Equal(JTokenType.Null, JObject.FromObject(RainProtocol.ClosedMask(12, null, "all"))["msgid"].Type);
        }
    }
}
