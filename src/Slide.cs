/*
 * Models one digital slide, which is either a single data file or a folder of files, and lists its
 * folders and files with their sizes. The constructor resolves paths through SlideNameParser and
 * loads or creates the slide's Guid in its info.ini. For a folder slide it also scans the whole
 * tree at once. For a one-file slide, the file and folder lists are built lazily on the first read
 * of SlideFiles or SlideDirs. SlideLength grows by the length of every file added to the file
 * list, including files added later through addExtraData.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Represents a digital slide.
    /// </summary>
    public class Slide
    {
        #region fields
        /// <summary>
        /// For a one-file slide both lists stay null until the matching property is read, while
        /// GetSlideFiles fills both together for a folder slide.
        /// </summary>
        private List<SlideDir> m_SlideDirList;
        private List<SlideFile> m_SlideFileList;
        #endregion

        #region properties

        /// <summary>
        /// Gets the name of the digital slide.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the GUID.
        /// </summary>
        public string Guid { get; private set; }

        /// <summary>
        /// Gets the local path of the file name or the directory of the digital slide.
        /// </summary>
        public string LocalPath { get; private set; }

        /// <summary>
        /// Gets the base path of the directory of the digital slide.
        /// </summary>
        public string BasePath { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the digital slide exists in only one file.
        /// </summary>
        public bool IsOneFile { get; private set; }

        /// <summary>
        /// Gets the INI file's local path.
        /// </summary>
        public string InfoIniName { get; private set; }

        /// <summary>
        /// Sum of the byte lengths of the files in the file list; for a one-file slide it stays 0
        /// until SlideFiles is first read.
        /// </summary>
        public long SlideLength { get; private set; }
        /// <summary>
        /// Gets the list of slide directories which behind in the digital slide's directory.
        /// </summary>
        public List<SlideDir> SlideDirs
        {
            get
            {
                if (m_SlideDirList == null)
                {
                    if (IsOneFile)
                    {
                        // The single entry is named after the data file without its extension, so
                        // C:\s\a.svs gives LocalPath C:\s\a and RelativePath a, while its times
                        // come from the folder holding the file.
                        m_SlideDirList = new List<SlideDir>();
                        FileInfo fi = new FileInfo(LocalPath);
                        DirectoryInfo di = new DirectoryInfo(fi.DirectoryName);
                        string mdsFileName = Path.GetFileNameWithoutExtension(fi.Name);
                        m_SlideDirList.Add(new SlideDir
                        {
                            BelongSlide = this,
                            LocalPath = Path.Combine(fi.DirectoryName, mdsFileName),
                            RelativePath = mdsFileName,
                            Name = mdsFileName,
                            CreateTime = di.CreationTime,
                            LastAccessTime = di.LastAccessTime
                        });
                    }
                    else
                    {
                        // A folder slide is scanned, which fills this list and the file list
                        // together.
                        GetSlideFiles();
                    }
                }
                return m_SlideDirList;
            }
        }

        /// <summary>
        /// Gets the list of slide files which behind in the digital slide's directory.
        /// </summary>
        public List<SlideFile> SlideFiles
        {
            get
            {
                if (m_SlideFileList == null)
                {
                    if (IsOneFile)
                    {
                        m_SlideFileList = new List<SlideFile>();
                        FileInfo fi = new FileInfo(LocalPath);
                        // RelativePath places the file under a folder named after itself, so a.svs
                        // becomes a\a.svs, matching the folder entry SlideDirs builds.
                        m_SlideFileList.Add(new SlideFile
                        {
                            BelongSlide = this,
                            Length = fi.Length,
                            LocalPath = fi.FullName,
                            RelativePath = Path.Combine(Path.GetFileNameWithoutExtension(fi.Name), fi.Name),
                            Name = fi.Name,
                            CreateTime = fi.CreationTime,
                            LastAccessTime = fi.LastAccessTime
                        });
                        // Counted once, because the list is cached after this first read.
                        SlideLength += fi.Length;
                    }
                    else
                    {
                        GetSlideFiles();
                    }
                }
                return m_SlideFileList;
            }
        }
        #endregion

        /// <summary>
        /// Appends a file from outside the scanned tree; it does nothing when the file does not
        /// exist or when the file list has not been built yet, which for a one-file slide means
        /// before SlideFiles has been read.
        /// </summary>
        public void addExtraData(string filePath,string saveSlideFolderName)
        {
            if (m_SlideFileList==null||!File.Exists(filePath))
            {
                return;
            }
            FileInfo fi = new FileInfo(filePath);
            // RelativePath joins the slide name, the given folder and the file name: Name a,
            // folder extra and file x.txt give a\extra\x.txt.
            m_SlideFileList.Add(new SlideFile
            {
                BelongSlide = this,
                Length = fi.Length,
                LocalPath = fi.FullName,
                RelativePath = Path.Combine(Name, saveSlideFolderName, fi.Name),
                Name = fi.Name,
                CreateTime = fi.CreationTime,
                LastAccessTime = fi.LastAccessTime
            });
            SlideLength += fi.Length;
        }
        #region constructors

        /// <summary>
        /// Initializes a new instance of the Slide class.
        /// </summary>
        /// <param name="slideName">The .mds file name or directory of the slide.</param>
        public Slide(string slideName)
        {
            // The parser throws SlidePathException when the path is neither an existing file nor a
            // folder holding a .m??, .svs, .mdsx or .ndpi file.
            SlideNameInfo names = SlideNameParser.GetSlideNames(slideName);

            // 获取文件路径
            if (names.IsOneFile)
            {
                LocalPath = names.DataFileName;
            }
            else
            {
                LocalPath = names.SlideDirName;
            }

            IsOneFile = names.IsOneFile;

            Name = names.SlideName;
            InfoIniName = names.InfoIniName;
            // InfoIniName must be set before this call, since the Guid is read from, and may be
            // written to, that file.
            GetGuid();
            if (!names.IsOneFile)
            {
                // Only folder slides are scanned here; a folder that does not exist raises
                // SlideNotFoundException.
                GetSlideFiles();
            }
        }

        #endregion

        /// <summary>
        /// Reads Guid from the info section; when it is absent or empty, a new one is generated and
        /// written back, so later loads of the same slide see the same value.
        /// </summary>
        private void GetGuid()
        {
            INIFile iniFile = new INIFile(this.InfoIniName);
            this.Guid = iniFile.ReadValue("info", "Guid");
            if (string.IsNullOrEmpty(this.Guid))
            {
                this.Guid = System.Guid.NewGuid().ToString();
                iniFile.WriteValue("info", "Guid", this.Guid);
            }
        }

        /// <summary>
        /// Replaces both lists and rebuilds them from the folder at LocalPath: the root folder
        /// entry comes first, then a depth-first walk adds files and subfolders.
        /// </summary>
        private void GetSlideFiles()
        {
            if (!Directory.Exists(LocalPath))
            {
                throw new SlideNotFoundException();
            }

            m_SlideDirList = new List<SlideDir>();
            m_SlideFileList = new List<SlideFile>();

            DirectoryInfo di = new DirectoryInfo(LocalPath);
            // BasePath is the parent folder, so every RelativePath starts with the slide folder's
            // name, e.g. BasePath D:\data with RelativePath s1\tiles\x.jpg.
            BasePath = di.Parent.FullName;
            this.Name = di.Name;

            m_SlideDirList.Add(new SlideDir
                {
                    BelongSlide = this,
                    LocalPath = LocalPath,
                    RelativePath = di.Name,
                    Name = di.Name,
                    CreateTime = di.CreationTime,
                    LastAccessTime = di.LastAccessTime
                }
            );
            RecursiveGetSlideFiles(di.Name);
        }

        /// <summary>
        /// Resolves relativePath against BasePath and adds the folder's accepted files. It then
        /// adds each non-hidden subfolder followed by its own contents, so a parent always precedes
        /// its children in the folder list.
        /// </summary>
        private void RecursiveGetSlideFiles(string relativePath)
        {
            string localPath = Path.Combine(BasePath, relativePath);
            DirectoryInfo di = new DirectoryInfo(localPath);

            FileInfo[] files = di.GetFiles();
            foreach (FileInfo fileInfo in files)
            {
                // SlideFormat.IsValidFile rejects files that do not exist, hidden files and .exe
                // files.
                if (SlideFormat.IsValidFile(fileInfo))
                {
                    this.m_SlideFileList.Add(new SlideFile()
                    {
                        BelongSlide = this,
                        Length = fileInfo.Length,
                        LocalPath = fileInfo.FullName,
                        RelativePath = Path.Combine(relativePath, fileInfo.Name),
                        Name = fileInfo.Name,
                        CreateTime = fileInfo.CreationTime,
                        LastAccessTime = fileInfo.LastAccessTime
                    });
                    SlideLength += fileInfo.Length;
                }


            }

            DirectoryInfo[] directorys = di.GetDirectories();
            foreach (DirectoryInfo dir in directorys)
            {
                // A hidden subfolder is skipped together with everything beneath it.
                if ((dir.Attributes & FileAttributes.Hidden) <= 0)
                {
                    SlideDir childDir = new SlideDir
                    {
                        BelongSlide = this,
                        LocalPath = dir.FullName,
                        RelativePath = Path.Combine(relativePath, dir.Name),
                        Name = dir.Name,
                        CreateTime = dir.CreationTime,
                        LastAccessTime = dir.LastAccessTime
                    };

                    this.m_SlideDirList.Add(childDir);
                    RecursiveGetSlideFiles(childDir.RelativePath);
                }
            }
        }


        /// <summary>
        /// Reads ROIs from InfoIniName, the slide folder's info.ini or, for a one-file slide, the
        /// one in its .dsmeta folder.
        /// </summary>
        public List<ROI> GetROIs()
        {
            SlideINI ini = new SlideINI(InfoIniName);
            return ini.GetROIs();
        }

        /// <summary>
        /// Writes to InfoIniName, and updates the in-memory Guid first.
        /// </summary>
        public void ChangeGuid(string guid)
        {
            INIFile iniFile = new INIFile(InfoIniName);

            Guid = guid;
            iniFile.WriteValue("info", "Guid", Guid);
        }
    }
}
