using System;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// The exception thrown when the slide's folder does not exist.
    /// </summary>
    public class SlideNotFoundException : Exception
    {
    }
}
