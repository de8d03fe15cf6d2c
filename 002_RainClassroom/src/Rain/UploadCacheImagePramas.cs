namespace Rain
{
    /// <summary>
    /// A cached whiteboard page image waiting in the overlay's upload list.
    /// </summary>
    public class UploadCacheImagePramas
    {
    }
}
