using System;
using System.IO;
using Syvator.DigitalSlide.Properties;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Provides methods to valid the digital slide's format or files' format.
    /// </summary>
    public class SlideFormat
    {
        #region fields

        /// <summary>
        /// Kept for reference. No method reads it.
        /// </summary>
        private static string[] m_FileExtensions = new string[] { "mds", "mi2", "txt", "bmp", "jpg", "jpeg", "doc", "docx", "ini" };
        private static string[] m_IllegalExtensions = new string[] { "exe" };
        /// <summary>
        /// Compared without case and without the leading dot, for example ".MDS" matches "mds".
        /// </summary>
        private static string[] m_DigitalFileExtensions = new string[] { "mds", "mi2" };

        #endregion

        #region properties

        /// <summary>
        /// Gets the last exception message.
        /// </summary>
        public static string ErrorMessage { get; private set; }

        #endregion

        #region methods

        /// <summary>
        /// Determines whether this file is part of digital slide, and is the main data file.
        /// </summary>
        /// <param name="fileName">The local path of this file.</param>
        /// <returns>True if this file is main data file.</returns>
        public static bool IsMainDataFile(string fileName)
        {
            string ext = Path.GetExtension(fileName);
            // A file name with no extension is never a main data file.
            if (string.IsNullOrEmpty(ext)) return false;

            if (IsDigitalFileExtension(ext))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private static bool IsDigitalFileExtension(string extension)
        {
            foreach (string m in m_DigitalFileExtensions)
            {
                if (String.Compare(m, extension.TrimStart('.'), true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether a file is valid.
        /// </summary>
        /// <param name="file">File.</param>
        /// <returns>True if it is valid.</returns>
        public static bool IsValidFile(FileInfo file)
        {
            // ErrorMessage is static and cleared on each call, so it holds the reason from the
            // most recent check only and is shared across threads.
            ErrorMessage = string.Empty;
            if (!file.Exists)
            {
                ErrorMessage = Resources.ErrorFileNotFound;
                return false;
            }
            // A hidden file is rejected before its extension is checked.
            if ((file.Attributes & FileAttributes.Hidden) > 0)
            {
                ErrorMessage = Resources.ErrorFileHidden;
                return false;
            }
            if (IsIllegalExtension(file.Extension))
            {
                ErrorMessage = Resources.ErrorFileNotSupport;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether a directory is part of digital slide.
        /// </summary>
        /// <param name="dir">If the local path of this directory.</param>
        /// <returns>True if this directory is part of digital slide.</returns>
        public static bool IsValidSlide(DirectoryInfo dir)
        {
            ErrorMessage = string.Empty;
            if ((dir.Attributes & FileAttributes.System) > 0)
            {
                return false;
            }
            if ((dir.Attributes & FileAttributes.Hidden) > 0)
            {
                return false;
            }

            // The wildcard matches any three-letter extension starting with "m", not only mds and
            // mi2.
            FileInfo[] mdsFiles = dir.GetFiles("*.m??");
            if (mdsFiles == null || mdsFiles.Length == 0)
            {
                ErrorMessage = Resources.ErrorSlideFormat;
                return false;
            }
            string infoFileName = Path.Combine(dir.FullName, "info.ini");
            if (!File.Exists(infoFileName))
            {
                ErrorMessage = Resources.ErrorSlideFormat;
                return false;
            }
            return true;
        }

        private static bool IsIllegalExtension(string ext)
        {
            foreach (string m in m_IllegalExtensions)
            {
                if (String.Compare(m, ext.TrimStart('.'), true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
