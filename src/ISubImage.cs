namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Represents a sub image of a digital slide.
    /// </summary>
    public interface ISubImage
    {
        /// <summary>
        /// Gets the ROI the sub image shows.
        /// </summary>
        ROI ROI { get; }
    }
}
