using Rain.Data;

namespace RainClassroom.Live
{
    /// <summary>
    /// Reply of /api/lesson/live/start_live/: the server's live id and the address to push to.
    /// </summary>
    public class StartLiveRet : RainRet
    {
        public LiveData Data { get; set; }

        public class LiveData
        {
            public int live_id { get; set; }
            public string live_urls { get; set; }
        }
    }
}
