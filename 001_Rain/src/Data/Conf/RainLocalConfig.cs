namespace Rain.Data.Conf
{
    /// <summary>
    /// Settings of this machine that the add-ins are told about.
    /// </summary>
    public class RainLocalConfig
    {
        public BoardConfig BoardConfig { get; set; } = new BoardConfig();
    }
}
