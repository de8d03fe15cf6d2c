namespace Rain.Data.Conf
{
    /// <summary>
    /// The signed-in teacher's identity for server requests.
    /// </summary>
    public abstract class RainAPIUserConfigBase
    {
        public abstract int UserID { get; }

        public abstract string Auth { get; }
    }
}
