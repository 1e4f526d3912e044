using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Syvator.DigitalSlide
{
    public class SlideFinder
    {
        /// <summary>
        /// Each argument may be a folder, which is searched recursively, or an existing ".svs"
        /// file, which is added as it is. Other file paths and paths that do not exist are skipped.
        /// </summary>
        public static string[] GetSubSlides(params string[] dirPathes)
        {
            List<string> slideList = new List<string>();

            foreach (string dirPath in dirPathes)
            {
                if (!Directory.Exists(dirPath))
                {
                    if (File.Exists(dirPath) && dirPath.EndsWith(".svs", StringComparison.OrdinalIgnoreCase))
                    {
                        slideList.Add(dirPath);
                    }
                    continue;
                }

                DirectoryInfo rootDir = new DirectoryInfo(dirPath);
                if (!rootDir.Exists) continue;
                RecursiveGetSubSlides(rootDir, slideList);
            }

            return slideList.ToArray();
        }

        private static void RecursiveGetSubSlides(DirectoryInfo dir
            , List<string> slideList)
        {
            // Searches this folder's own files; the recursion below reaches its subfolders.
            // Extensions are matched without case, so ".SVS" is found too.
            StringComparison ignoreCase = StringComparison.OrdinalIgnoreCase;
            string[] subsvsFiles;
            try
            {
                subsvsFiles = Directory.EnumerateFiles(dir.FullName, "*.*", SearchOption.TopDirectoryOnly)
                    .Where(s => s.EndsWith(".svs", ignoreCase) || s.EndsWith(".vms", ignoreCase) || s.EndsWith(".vmu", ignoreCase)
                        || s.EndsWith(".ndpi", ignoreCase) || s.EndsWith(".scn", ignoreCase) || s.EndsWith(".mrxs", ignoreCase)
                        || s.EndsWith(".svslide", ignoreCase) || s.EndsWith(".bif", ignoreCase)).ToArray();
            }
            catch
            {
                // A folder that cannot be read is skipped, and the search goes on with the others.
                return;
            }
            foreach (string file in subsvsFiles)
            {
                if (!slideList.Contains(file))
                {
                    slideList.Add(file);
                }
            }

            // A matching folder is added as one slide, and its subfolders are not searched.
            if (SlideFormat.IsValidSlide(dir))
            {
                slideList.Add(dir.FullName);
                return;
            }

            DirectoryInfo[] subDirs;
            // Folders that cannot be listed are skipped silently.
            try
            {
                subDirs = dir.GetDirectories();
                foreach (DirectoryInfo subDir in subDirs)
                {
                    RecursiveGetSubSlides(subDir, slideList);
                }
            }
            catch
            {
                // ignore
            }
        }
    }
}
