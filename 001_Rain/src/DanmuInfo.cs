using Rain.Data;

namespace Rain
{
    /// <summary>
    /// One bullet comment of the lesson, as listed in the danmaku panel.
    /// </summary>
    public class DanmuInfo
    {
        public int ID { get; set; }

        public string Message { get; set; }

        public DanmuInfo()
        {
        }

        public DanmuInfo(DanmuItem item)
        {
            ID = item.ID;
            Message = item.Message;
        }
    }
}
