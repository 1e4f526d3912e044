namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Represents a directory in the digital slide's directory.
    /// </summary>
    public class SlideDir : SlideItem
    {
    }
}
