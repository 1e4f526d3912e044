namespace Syvator.DigitalSlide
{
    /// <summary>
    /// The image format of the tiles in the data file.
    /// </summary>
    public enum TileFormat
    {
        Jpeg
    }
}
