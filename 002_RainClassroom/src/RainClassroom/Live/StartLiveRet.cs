using Rain.Data;

namespace RainClassroom.Live
{
    /// <summary>
    /// Reply of /api/lesson/live/start_live/: the server's live id, the address to push to and the stream's
    /// settings (empty values mean the caller's defaults).
    /// </summary>
    public class StartLiveRet : RainRet
    {
        public LiveData Data { get; set; }

        public class LiveData
        {
            public int live_id { get; set; }
            public string live_urls { get; set; }
            public LiveConfig config { get; set; }
        }

        public class LiveConfig
        {
            public string resolution { get; set; }
            public string rate { get; set; }
            public string fps { get; set; }
        }
    }
}
