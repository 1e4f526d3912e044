using System;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Represents an item in the digital slide's directory.
    /// </summary>
    public abstract class SlideItem
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the name of the item.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the local path of the item.
        /// </summary>
        public string LocalPath { get; set; }

        /// <summary>
        /// Gets or sets the path of the item relative to the slide's base path.
        /// </summary>
        public string RelativePath { get; set; }

        /// <summary>
        /// Gets or sets the creation time.
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Gets or sets the last access time.
        /// </summary>
        public DateTime LastAccessTime { get; set; }

        /// <summary>
        /// Gets or sets the slide this item belongs to.
        /// </summary>
        public Slide BelongSlide { get; set; }

        /// <summary>
        /// Abstract with a protected constructor, so only SlideDir and SlideFile can be created.
        /// Both share the path, time and owner fields set from FileInfo or DirectoryInfo.
        /// </summary>
        protected SlideItem()
        {
        }
    }
}
