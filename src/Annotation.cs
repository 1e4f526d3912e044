using System.Drawing;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Represents an annotation drawn on a digital slide.
    /// </summary>
    public class Annotation
    {
        /// <summary>
        /// Gets or sets the annotation's text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the annotation's points in slide pixels.
        /// </summary>
        public PointF[] Points { get; set; }
    }
}
