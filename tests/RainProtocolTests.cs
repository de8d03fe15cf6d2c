using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RainClassroom.Tests
{
    // Messages to the classroom server: the ids that pair a message with its echoes, and the
    // closed-mask message every overlay panel sends.
    public class RainProtocolTests
    {
        [Fact]
        public void MessageIdsStayUniqueAcrossThreads()
        {
            int[] ids = new int[4000];
            Parallel.For(0, ids.Length, i => ids[i] = RainProtocol.NewMsgID());
            Assert.Equal(ids.Length, ids.Distinct().Count());
            Assert.True(RainProtocol.NewMsgID() > ids.Max());
        }

        [Fact]
        public void ClosedMaskIsAnActionMessage()
        {
            JObject m = JObject.FromObject(RainProtocol.ClosedMask(12, 5, "danmu"));
            Assert.Equal("closedmask", (string)m["action"]);
            Assert.Equal(12, (int)m["lessonid"]);
            Assert.Equal("danmu", (string)m["mask"]);
            Assert.Equal(5, (int)m["msgid"]);
            Assert.Equal(JTokenType.Null, JObject.FromObject(RainProtocol.ClosedMask(12, null, "all"))["msgid"].Type);
        }
    }
}
