namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Represents a layer of the slide's image pyramid.
    /// </summary>
    public class LayerInfo
    {
        /// <summary>
        /// Gets or sets the index of the layer, 0 being the largest.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the layer's width over the slide's width.
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// Gets or sets the number of tile rows.
        /// </summary>
        public int Rows { get; set; }

        /// <summary>
        /// Gets or sets the number of tile columns.
        /// </summary>
        public int Cols { get; set; }
    }
}
