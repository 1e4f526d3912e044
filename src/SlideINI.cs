/*
 * Reads and writes typed slide metadata in an INI file through the single INIFile created by the
 * constructor. Most values sit in the info section, while each region of interest has its own
 * section named link followed by a number. The link section's linknum key holds the region count.
 * Getters turn absent or unparsable text into fixed defaults instead of failing, and GetGuid and
 * GetScanObjective may write a default back. Deleting or updating ROI sections leaves linknum
 * alone, so callers pair those calls with UpdateROICount.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Provides methods to parse digital slide's INI File. 
    /// </summary>
    public class SlideINI
    {
        #region fields

        /// <summary>
        /// Every read and write in this class goes through this object, bound to the file name
        /// given at construction.
        /// </summary>
        private INIFile m_INIFile;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the SlideINI class with a fule name.
        /// </summary>
        /// <param name="fileName">The local path of the file.</param>
        public SlideINI(string fileName)
        {
            m_INIFile = new INIFile(fileName);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Gets the value of the format, section name and key.
        /// </summary>
        /// <param name="section">Section name</param>
        /// <param name="key">key</param>
        /// <returns></returns>
        public string Read(string section, string key)
        {
            return m_INIFile.ReadValue(section, key);
        }

        /// <summary>
        /// Write the value of the format, section name and key.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Write(string section, string key, string value)
        {
            m_INIFile.WriteValue(section, key, value);
        }

        /// <summary>
        /// Gets the  GUID.
        /// </summary>
        /// <returns></returns>
        public string GetGuid()
        {
            string value = m_INIFile.ReadValue("info", "Guid");
            // An absent or empty Guid is replaced by a new one that is saved at once, so later
            // calls read the saved value.
            if (string.IsNullOrEmpty(value))
            {
                value = System.Guid.NewGuid().ToString();
                m_INIFile.WriteValue("info", "Guid", value);
            }
            return value;
        }

        /// <summary>
        /// Gets the file's width.
        /// </summary>
        /// <returns></returns>
        public int GetWidth()
        {
            // Absent or non-integer text yields 0, since TryParse sets result to 0 when it fails.
            string value = m_INIFile.ReadValue("info", "mifwidth");
            int result = 0;
            int.TryParse(value, out result);
            return result;
        }

        public void SetWidth(int width)
        {
            m_INIFile.WriteValue("info", "mifwidth", width.ToString());
        }

        /// <summary>
        /// Gets the file's height.
        /// </summary>
        /// <returns></returns>
        public int GetHeight()
        {
            // Same rule as the width: 0 when absent or not an integer.
            string value = m_INIFile.ReadValue("info", "mifheight");
            int result = 0;
            int.TryParse(value, out result);
            return result;
        }

        public void SetHeight(int height)
        {
            m_INIFile.WriteValue("info", "mifheight", height.ToString());
        }


        /// <summary>
        /// 设置图层数
        /// </summary>
        /// <param name="count"></param>
        public void SetTierCount(int count)
        {
            // Stored under the same key that GetTierCount reads.
            m_INIFile.WriteValue("info", "tierCount", count.ToString());
        }

        /// <summary>
        /// Get the specimen's creation date time in seconds since 1970 (UTC).
        /// </summary>
        /// <returns></returns>
        public long GetCreateTime()
        {
            // 0 when the key is absent or not a whole number.
            string value = m_INIFile.ReadValue("info", "createTime");
            long result;
            long.TryParse(value, out result);
            return result;
        }

        /// <summary>
        /// Get the specimen's creation date time text.
        /// </summary>
        /// <returns></returns>
        public string GetCreateTimeText()
        {
            string value = m_INIFile.ReadValue("info", "createTimeText");
            // An empty value is returned as null, so callers only need to test for null.
            if (!string.IsNullOrEmpty(value))
                return value;

            return null ;
        }

        /// <summary>
        /// Gets the file's scale in micro meter length per pixel.
        /// </summary>
        /// <returns></returns>
        public double GetScale()
        {
            // Parsed with the current culture; any failure gives 1.0 micrometre per pixel rather
            // than 0.
            string value = m_INIFile.ReadValue("info", "scale");
            double result = 1;
            if (double.TryParse(value, out result))
                return result;
            
            return 1.0;
        }

        /// <summary>
        /// Gets the file's scan objective.
        /// </summary>
        /// <returns></returns>
        public float GetScanObjective()
        {
            // An absent or empty key returns 40 without writing anything, unlike the zero case
            // below.
            string value = m_INIFile.ReadValue("info", "scanlens");
            if (string.IsNullOrEmpty(value))
                return 40;

            float result = 0;
            float.TryParse(value, out result);
            // An unparsable or zero value writes 40 back to the file and returns it.
            if (result == 0)
            {
                SetScanObjective(40);
                result = 40;
            }
            return result;
        }

        /// <summary>
        /// 获取图层数
        /// </summary>
        /// <returns></returns>
        public int GetTierCount()
        {
            string value = m_INIFile.ReadValue("info", "tierCount");
            // An absent or unparsable count means one tier.
            int result = 1;
            if (int.TryParse(value, out result))
                return result;

            return 1;
        }

        /// <summary>
        /// 获取图层间距；Z方向步长
        /// </summary>
        /// <returns></returns>
        public double GetTierSpace()
        {
            // No recorded spacing gives 0.0.
            string value = m_INIFile.ReadValue("info", "tierSpacing");
            double result = 0;
            if (double.TryParse(value, out result))
                return result;

            return 0.0;
        }


        public void SetScanObjective(float objective)
        {
            m_INIFile.WriteValue("info", "scanlens", objective.ToString());
        }

        /// <summary>
        /// Gets the scan region.
        /// </summary>
        /// <returns></returns>
        public RectangleF GetScanRegion()
        {
            try
            {
                float top, left, right, bottom;
                // Each edge that is absent or unparsable becomes 0.
                float.TryParse(m_INIFile.ReadValue("info", "scanRegion_Top"), out top);
                float.TryParse(m_INIFile.ReadValue("info", "scanRegion_Left"), out left);
                float.TryParse(m_INIFile.ReadValue("info", "scanRegion_Right"), out right);
                float.TryParse(m_INIFile.ReadValue("info", "scanRegion_Bottom"), out bottom);

                // Edges become position and size: left 10, top 20, right 110, bottom 70 give x 10,
                // y 20, width 100, height 50.
                return new RectangleF(left, top, right - left, bottom - top);
            }
            catch
            {
                // Any exception while reading yields RectangleF.Empty.
                return RectangleF.Empty;
            }
        }

        public long GetFolderSize()
        {
            try
            {
                long result = 0;

                // Read from its own folderSize section; absent or unparsable text, or a failing
                // read, gives 0.
                string value = m_INIFile.ReadValue("folderSize", "size");
                long.TryParse(value, out result);
                return result;
            }
            catch
            {
                return 0;
            }
        }

        public string GetScanMachineInfo()
        {
            return m_INIFile.ReadValue("info", "scanMachineInfo");
        }

        /// <summary>
        /// Gets the barcode.
        /// </summary>
        /// <returns></returns>
        public string GetBarcode()
        {
            return m_INIFile.ReadValue("info", "Barcode");
        }

        public void SetBarcode(string barcode)
        {
            m_INIFile.WriteValue("info", "Barcode", barcode);
        }

        /// <summary>
        /// Gets the barcode metadata.
        /// </summary>
        /// <returns></returns>
        public string GetBarcodeMetadata()
        {
            return m_INIFile.ReadValue("info", "BarcodeMetadata");
        }

        public void SetBarcodeMetadata(string barcodeMetadata)
        {
            m_INIFile.WriteValue("info", "BarcodeMetadata", barcodeMetadata);
        }

        /// <summary>
        /// Gets the ROI informations.
        /// </summary>
        /// <returns></returns>
        public List<ROI> GetROIs()
        {
            // Collects up to linknum ROIs by probing sections link0, link1 and so on up to maxId,
            // so the numbering may have gaps.
            List<ROI> roiList = new List<ROI>();
            string value = m_INIFile.ReadValue("link", "linknum");
            int roiCount = 0;
            int.TryParse(value, out roiCount);

            int maxId = 0;
            string maxIdValue = m_INIFile.ReadValue("info", "maxID");
            int.TryParse(maxIdValue, out maxId);
            // Without maxID the search limit is twice the count, so linknum 2 searches link0
            // through link4.
            if (maxId == 0) maxId = roiCount*2;

            int readCount = 0;
            for (int i = 0; i <= maxId; i++)
            {
                string linkName = "link" + i;
                // A section counts as present only when its x1 key has text.
                string checkValue = m_INIFile.ReadValue(linkName, "x1");
                if (!string.IsNullOrEmpty(checkValue))
                {
                    ROI roi = ReadROI(linkName, i);
                    roiList.Add(roi);
                    readCount++;
                }

                // Stops as soon as linknum sections have been found. For example, linknum 2 with
                // sections link1 and link3 reads link1, then link3, and stops at i = 3. With
                // linknum 0 and no link0, the loop stops after its first pass.
                if (readCount == roiCount)
                    break;
            }

            return roiList;
        }

        public void DeleteROIs(IList<ROI> roiList)
        {
            // Only the ROI sections are written here; linknum is not changed, which UpdateROICount
            // does separately.
            foreach (ROI roi in roiList)
            {
                m_INIFile.WriteValue(roi.LinkId, null, null);
            }
        }

        public void UpdateROICount(int roiCount)
        {
            m_INIFile.WriteValue("link", "linknum", roiCount.ToString());
        }

        public void UpdateROIs(IList<ROI> roiList)
        {
            // Each ROI is written to the section named by its LinkId; linknum and maxID stay as
            // they are.
            foreach (ROI roi in roiList)
            {
                WriteROI(roi);
            }
        }


        /// <summary>
        /// Builds one ROI from a link section; each absent or unparsable number becomes 0, and
        /// linkName and linkId become LinkId and ID.
        /// </summary>
        public ROI ReadROI(string linkName, int linkId)
        {
            int x1, y1, x2, y2;
            float lens;
            int imageWidth, imageHeight;
            uint rows, cols;

            bool hasPicture = false;
            
            int.TryParse(m_INIFile.ReadValue(linkName, "x1"), out x1);
            int.TryParse(m_INIFile.ReadValue(linkName, "y1"), out y1);
            int.TryParse(m_INIFile.ReadValue(linkName, "x2"), out x2);
            int.TryParse(m_INIFile.ReadValue(linkName, "y2"), out y2);
            // Lens is parsed as a float and then truncated to int, so 40.7 becomes 40.
            float.TryParse(m_INIFile.ReadValue(linkName, "lens"), out lens);
            int.TryParse(m_INIFile.ReadValue(linkName, "ImageWidth"), out imageWidth);
            int.TryParse(m_INIFile.ReadValue(linkName, "ImageHeight"), out imageHeight);
            uint.TryParse(m_INIFile.ReadValue(linkName, "Rows"), out rows);
            uint.TryParse(m_INIFile.ReadValue(linkName, "Cols"), out cols);
            // HasPicture is true only for the text yes in any letter case, which matches the Yes
            // that WriteROI stores.
            hasPicture = m_INIFile.ReadValue(linkName, "picture").ToUpper() == "YES";

            ROI roi = new ROI
                          {
                              LinkId = linkName,
                              ID = linkId,
                              X1 = x1,
                              Y1 = y1,
                              X2 = x2,
                              Y2 = y2,
                              Lens = (int) lens,
                              ImageWidth = imageWidth,
                              ImageHeight = imageHeight,
                              Rows = rows,
                              Cols = cols,
                              HasPicture = hasPicture
                          };
            return roi;
        }

        public void WriteROI(ROI roi)
        {
            // Writes all ten keys that ReadROI reads, into the section named by LinkId.
            m_INIFile.WriteValue(roi.LinkId, "x1", roi.X1.ToString());
            m_INIFile.WriteValue(roi.LinkId, "y1", roi.Y1.ToString());
            m_INIFile.WriteValue(roi.LinkId, "x2", roi.X2.ToString());
            m_INIFile.WriteValue(roi.LinkId, "y2", roi.Y2.ToString());
            m_INIFile.WriteValue(roi.LinkId, "lens", roi.Lens.ToString());
            m_INIFile.WriteValue(roi.LinkId, "ImageWidth", roi.ImageWidth.ToString());
            m_INIFile.WriteValue(roi.LinkId, "ImageHeight", roi.ImageHeight.ToString());
            m_INIFile.WriteValue(roi.LinkId, "Rows", roi.Rows.ToString());
            m_INIFile.WriteValue(roi.LinkId, "Cols", roi.Cols.ToString());
            m_INIFile.WriteValue(roi.LinkId, "picture", roi.HasPicture ? "Yes" : "No");
        }

        public void UpdateGuid(string guid)
        {
            // Overwrites the Guid unconditionally, unlike GetGuid, which writes only when none is
            // stored.
            m_INIFile.WriteValue("info", "Guid", guid);
        }

        #endregion
    }
}
