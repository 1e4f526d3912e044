using System.IO;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Provides method to parse the digital slide's name, such as a directory path, a .mds file path.
    /// </summary>
    public class SlideNameParser
    {
        /// <summary>
        /// Gets the digital slide's name.
        /// </summary>
        /// <param name="filePath">MDS file path or directory name of the digital slide.</param>
        /// <returns></returns>
        public static SlideNameInfo GetSlideNames(string filePath)
        {
            SlideNameInfo info = new SlideNameInfo();
            if (File.Exists(filePath))
            {
                FileInfo fi = new FileInfo(filePath);

                info.DataFileName = filePath;
                info.SlideDirName = fi.DirectoryName;
                // SlideName drops the extension, so "a.mds" gives "a", while the metadata folder
                // keeps it as "a.mds.dsmeta".
                info.SlideName = Path.GetFileNameWithoutExtension(fi.Name);

                string slideDataDir = Path.Combine(fi.DirectoryName, fi.Name + ".dsmeta");
                if (!Directory.Exists(slideDataDir))
                {
                    Directory.CreateDirectory(slideDataDir);
                }
                info.SlideDataDir = slideDataDir;
                info.InfoIniName = Path.Combine(slideDataDir, "info.ini");
                info.NotesName = Path.Combine(slideDataDir, "Notes");
                info.NoteName = Path.Combine(slideDataDir, "Note.txt");
                info.ImageAdjustment = Path.Combine(slideDataDir, "ImageAdjustment.xml");
                info.CaseDirName = Path.Combine(slideDataDir, "case");
                info.CaptureDirName = Path.Combine(slideDataDir, "capture");

                info.DataFileExtension = fi.Extension;
                // Every existing file path is treated as a one-file slide, whatever its extension.
                info.IsOneFile = true;
            }
            else if (Directory.Exists(filePath))
            {
                DirectoryInfo di = new DirectoryInfo(filePath);
                info.SlideDirName = di.FullName;
                info.SlideDataDir = di.FullName;
                info.SlideName = di.Name;
                // Data file types are tried in a fixed order: "*.m??", then "*.svs", then
                // "*.mdsx", then "*.ndpi". Within the first type that matches, the first file
                // returned is used. "*.m??" also matches mi2 and three-letter mdsx names.
                FileInfo[] mdsFiles = di.GetFiles("*.m??");
                if (mdsFiles == null || mdsFiles.Length == 0)
                {
                    mdsFiles = di.GetFiles("*.svs");
                }

                if (mdsFiles == null || mdsFiles.Length == 0)
                {
                    mdsFiles = di.GetFiles("*.mdsx");
                }

                if (mdsFiles == null || mdsFiles.Length == 0)
                {
                    mdsFiles = di.GetFiles("*.ndpi");
                }

                if (mdsFiles != null && mdsFiles.Length > 0)
                {
                    info.DataFileName = mdsFiles[0].FullName;
                    info.DataFileExtension = mdsFiles[0].Extension;
                    // INI and note paths are set only when a data file is found. Otherwise the
                    // method throws.
                    info.InfoIniName = Path.Combine(di.FullName, "info.ini");
                    info.NotesName = Path.Combine(di.FullName, "Notes");
                    info.NoteName = Path.Combine(di.FullName, "Note.txt");
                    info.ImageAdjustment = Path.Combine(di.FullName, "ImageAdjustment.xml");
                    info.CaseDirName = Path.Combine(di.FullName, "case");
                    info.CaptureDirName = Path.Combine(di.FullName, "capture");
                }
                else
                {
                    throw new SlidePathException(filePath + " No mds or svs or mdsx or mi2 or ndpi file");
                }
            }
            else
            {
                throw new SlidePathException(filePath + " not exists");
            }

            return info;
        }
    }

    /// <summary>
    /// Represents the format of digital slide including names and paths.
    /// </summary>
    public class SlideNameInfo
    {
        /// <summary>
        /// Gets or sets digital slide's name.
        /// </summary>
        public string SlideName { get; set; }

        /// <summary>
        /// Gets or sets the local path of the data file.
        /// </summary>
        public string DataFileName { get; set; }

        /// <summary>
        /// Gets or sets the extension of data file.
        /// </summary>
        public string DataFileExtension { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the digital slide exists in only one file.
        /// </summary>
        public bool IsOneFile { get; set; }

        /// <summary>
        /// Gets or sets the local path of digital slide's directory.
        /// </summary>
        public string SlideDirName { get; set; }

        /// <summary>
        /// Gets or sets the meta data dir locate in xxx.mds.dsmeta in slide folder.
        /// </summary>
        public string SlideDataDir { get; set; }
        /// <summary>
        /// Gets or sets the case directory.
        /// </summary>
        public string CaseDirName { get; set; }

        /// <summary>
        /// Gets or sets the scan directory.
        /// </summary>
        public string CaptureDirName { get; set; }

        /// <summary>
        /// Gets or sets the info.ini's local path.
        /// </summary>
        public string InfoIniName { get; set; }

        /// <summary>
        /// Gets or sets the local path of the slide's Notes file.
        /// </summary>
        public string NotesName { get; set; }

        /// <summary>
        /// Gets or sets the local path of the specimen's note TXT file.
        /// </summary>
        public string NoteName { get; set; }

        public string ImageAdjustment { get; set; }
    }
}
