namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Represents a region of interest of a digital slide, stored in a [link*] section of info.ini.
    /// </summary>
    public class ROI
    {
        /// <summary>
        /// Gets or sets the section name, such as "link0".
        /// </summary>
        public string LinkId { get; set; }

        /// <summary>
        /// Gets or sets the number in the section name.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the left edge.
        /// </summary>
        public int X1 { get; set; }

        /// <summary>
        /// Gets or sets the top edge.
        /// </summary>
        public int Y1 { get; set; }

        /// <summary>
        /// Gets or sets the right edge.
        /// </summary>
        public int X2 { get; set; }

        /// <summary>
        /// Gets or sets the bottom edge.
        /// </summary>
        public int Y2 { get; set; }

        /// <summary>
        /// Gets or sets the objective the region was scanned with.
        /// </summary>
        public int Lens { get; set; }

        /// <summary>
        /// Gets or sets the width of the region's image.
        /// </summary>
        public int ImageWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of the region's image.
        /// </summary>
        public int ImageHeight { get; set; }

        /// <summary>
        /// Gets or sets the number of tile rows of the region's image.
        /// </summary>
        public uint Rows { get; set; }

        /// <summary>
        /// Gets or sets the number of tile columns of the region's image.
        /// </summary>
        public uint Cols { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the region has a picture.
        /// </summary>
        public bool HasPicture { get; set; }
    }
}
