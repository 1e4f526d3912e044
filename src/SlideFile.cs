namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Represents a file in the digital slide's directory.
    /// </summary>
    public class SlideFile : SlideItem
    {
        /// <summary>
        /// Gets or sets the length of the file.
        /// </summary>
        public long Length { get; set; }
    }
}
