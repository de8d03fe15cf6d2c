namespace Rain
{
    /// <summary>
    /// Declared for the overlay's tools; the effect comes with the tools.
    /// </summary>
    public class SpotlightShot
    {
        public void ShowSpotlight()
        {
        }

        public void HideSpotlight()
        {
        }
    }
}
