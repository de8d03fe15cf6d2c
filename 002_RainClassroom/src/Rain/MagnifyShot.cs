namespace Rain
{
    /// <summary>
    /// Declared for the overlay's tools; the effect comes with the tools.
    /// </summary>
    public class MagnifyShot
    {
        public void ShowMagnifier()
        {
        }

        public void HideMagnifier()
        {
        }
    }
}
