using System;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// The kinds of a digital slide.
    /// </summary>
    [Flags]
    public enum SlideType
    {
        ThreeD = 1,
        ROI = 2
    }
}
