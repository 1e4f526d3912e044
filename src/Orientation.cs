namespace Syvator.DigitalSlide
{
    /// <summary>
    /// The orientation asked of a profile image.
    /// </summary>
    public enum Orientation
    {
        Original,
        Horizontal,
        Vertical
    }
}
