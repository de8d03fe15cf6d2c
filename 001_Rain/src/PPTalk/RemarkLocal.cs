using System.Collections.Generic;
using Rain.Data.Lesson;

namespace Rain.PPTalk
{
    /// <summary>
    /// The remark (explanation) of a problem, as its shapes exported on this machine.
    /// </summary>
    public class RemarkLocal
    {
        public List<ShapeLocalInfo> Shapes { get; set; } = new List<ShapeLocalInfo>();
    }
}
