using System.Resources;

namespace Syvator.DigitalSlide.Properties
{
    /// <summary>
    /// A strongly typed class for the strings in Resources.resx.
    /// </summary>
    internal class Resources
    {
        #region fields

        private static ResourceManager m_ResourceManager;

        #endregion

        #region properties

        /// <summary>
        /// Gets the resource manager of this assembly's Resources.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (m_ResourceManager == null)
                {
                    m_ResourceManager = new ResourceManager("Syvator.DigitalSlide.Properties.Resources", typeof(Resources).Assembly);
                }

                return m_ResourceManager;
            }
        }

        internal static string ErrorFileNotFound
        {
            get { return ResourceManager.GetString("ErrorFileNotFound"); }
        }

        internal static string ErrorFileHidden
        {
            get { return ResourceManager.GetString("ErrorFileHidden"); }
        }

        internal static string ErrorFileNotSupport
        {
            get { return ResourceManager.GetString("ErrorFileNotSupport"); }
        }

        internal static string ErrorSlideFormat
        {
            get { return ResourceManager.GetString("ErrorSlideFormat"); }
        }

        #endregion
    }
}
