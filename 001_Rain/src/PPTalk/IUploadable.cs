namespace Rain.PPTalk
{
    /// <summary>
    /// Marks what the add-in uploads to the server (shapes).
    /// </summary>
    public interface IUploadable
    {
    }
}
