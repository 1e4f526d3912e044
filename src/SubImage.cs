namespace Syvator.DigitalSlide
{
    /// <summary>
    /// A sub image of a digital slide: one of its ROIs.
    /// </summary>
    public class SubImage : ISubImage
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the SubImage class with the slide's ROI of that id.
        /// </summary>
        public SubImage(IDigitalSlideFile slide, int imageId)
        {
            ROI = slide.GetROI(imageId);
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the ROI, or null when the slide has none with that id.
        /// </summary>
        public ROI ROI { get; private set; }

        #endregion
    }
}
