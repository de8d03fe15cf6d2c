namespace Rain.Data
{
    /// <summary>
    /// The fields every request to the classroom server carries.
    /// </summary>
    public interface IRainAPI
    {
        int UserID { get; }

        string Auth { get; }

        string Version { get; }

        string Language { get; }
    }
}
