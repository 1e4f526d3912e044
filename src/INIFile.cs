using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Reads and writes an INI file in UTF-8, with the meaning of the Windows private-profile calls.
    /// Section and key names match without regard to case.
    /// </summary>
    public class INIFile
    {
        #region fields

        private string m_FileName;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the INIFile class with a file name.
        /// </summary>
        /// <param name="fileName">The local path of the file.</param>
        public INIFile(string fileName)
        {
            m_FileName = fileName;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Gets the trimmed value of the key, or "" when the file, the section or the key is missing.
        /// </summary>
        public string ReadValue(string section, string key)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, FindSection(lines, section), key);
            if (index < 0)
            {
                return string.Empty;
            }

            return lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Writes the value, creating the file, the section or the key as needed. A null key removes
        /// the whole section; a null value removes the key.
        /// </summary>
        public void WriteValue(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            int start = FindSection(lines, section);
            int index = FindKey(lines, start, key);
            if (key == null || value == null)
            {
                if (key == null && start >= 0)
                {
                    lines.RemoveRange(start, FindSectionEnd(lines, start) - start);
                }
                else if (index >= 0)
                {
                    lines.RemoveAt(index);
                }
                else
                {
                    return;
                }
            }
            else if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else if (start >= 0)
            {
                // The new key goes after the section's last line that is not blank.
                int end = FindSectionEnd(lines, start);
                while (end > start + 1 && lines[end - 1].Trim().Length == 0)
                {
                    end--;
                }
                lines.Insert(end, key + "=" + value);
            }
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }

            File.WriteAllLines(m_FileName, lines, new UTF8Encoding(false));
        }

        #endregion

        #region private methods

        private List<string> ReadLines()
        {
            if (!File.Exists(m_FileName))
            {
                return new List<string>();
            }

            return new List<string>(File.ReadAllLines(m_FileName, Encoding.UTF8));
        }

        /// <summary>
        /// Gets the index of the section's header line, or -1.
        /// </summary>
        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]")
                    && string.Compare(line.Substring(1, line.Length - 2).Trim(), section, true) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets the index of the next section's header line, or the line count.
        /// </summary>
        private static int FindSectionEnd(List<string> lines, int start)
        {
            int i = start + 1;
            while (i < lines.Count && !lines[i].TrimStart().StartsWith("["))
            {
                i++;
            }

            return i;
        }

        /// <summary>
        /// Gets the index of the key's line in the section that starts at start, or -1.
        /// </summary>
        private static int FindKey(List<string> lines, int start, string key)
        {
            if (start < 0 || key == null)
            {
                return -1;
            }

            int end = FindSectionEnd(lines, start);
            for (int i = start + 1; i < end; i++)
            {
                int separator = lines[i].IndexOf('=');
                if (separator > 0 && string.Compare(lines[i].Substring(0, separator).Trim(), key, true) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        #endregion
    }
}
