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
                    // EndsWith here is case-sensitive, so ".SVS" is not matched.
                    if (File.Exists(dirPath) && dirPath.EndsWith(".svs"))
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
            // Searches the whole subtree on every call, so a file already found from a parent
            // folder is skipped here. An access error inside this search throws, because it sits
            // outside the try block.
            string[] subsvsFiles = Directory.EnumerateFiles(dir.FullName, "*.*", SearchOption.AllDirectories)
                .Where(s => s.EndsWith(".svs")||s.EndsWith(".vms") || s.EndsWith(".vmu") || s.EndsWith(".ndpi") || s.EndsWith(".scn")
                    || s.EndsWith(".mrxs") || s.EndsWith(".svslide") || s.EndsWith(".bif")).ToArray();
            foreach (string file in subsvsFiles)
            {
                if (!slideList.Contains(file))
                {
                    slideList.Add(file);
                }
            }

            // A matching folder is added as one slide, and its subfolders are not searched for
            // more folder slides.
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
