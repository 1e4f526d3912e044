using System;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// The exception thrown when a path is not a digital slide.
    /// </summary>
    public class SlidePathException : Exception
    {
        public SlidePathException(string message) : base(message)
        {
        }
    }
}
