// Stand-in for the scanner maker's slide SDK, which can't be had here. It reads a tiled pyramidal
// TIFF (an .svs file is one), whatever the file's extension, through BitMiracle.LibTiff.NET. The
// SDK's cipher is not rebuilt: a password lock is kept in a small file beside the data file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using BitMiracle.LibTiff.Classic;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Reads a slide's data file: its layers, tiers, tiles, macro and label images and header values.
    /// </summary>
    public class MdsFile : IDisposable
    {
        #region fields

        private string m_FileName;
        private Tiff m_Tiff;
        /// <summary>
        /// The directories of each layer's tiers, in file order; largest layer first.
        /// </summary>
        private List<List<short>> m_LayerDirectories;
        private List<LayerInfo> m_Layers = new List<LayerInfo>();
        private short m_MacroDirectory = -1;
        private short m_LabelDirectory = -1;
        private Dictionary<string, string> m_Description = new Dictionary<string, string>();
        private bool m_Unlocked;

        #endregion

        #region constructors

        /// <summary>
        /// Opens the data file read-only. A file that is not a TIFF throws.
        /// </summary>
        public MdsFile(string fileName)
        {
            m_FileName = fileName;
            m_Tiff = Tiff.Open(fileName, "r");
            if (m_Tiff == null)
            {
                throw new IOException(fileName + " is not a TIFF file.");
            }

            Width = GetInt(TiffTag.IMAGEWIDTH);
            Height = GetInt(TiffTag.IMAGELENGTH);
            TileWidth = GetInt(TiffTag.TILEWIDTH);
            TileHeight = GetInt(TiffTag.TILELENGTH);
            // The description holds "key = value" pairs separated by '|'.
            foreach (string pair in GetDescription().Split('|'))
            {
                int separator = pair.IndexOf('=');
                if (separator > 0)
                {
                    m_Description[pair.Substring(0, separator).Trim()] = pair.Substring(separator + 1).Trim();
                }
            }

            Dictionary<int, List<short>> directoriesByWidth = new Dictionary<int, List<short>>();
            for (short i = 0; i < m_Tiff.NumberOfDirectories(); i++)
            {
                m_Tiff.SetDirectory(i);
                int width = GetInt(TiffTag.IMAGEWIDTH);
                if (m_Tiff.IsTiled())
                {
                    if (!directoriesByWidth.ContainsKey(width))
                    {
                        directoriesByWidth[width] = new List<short>();
                    }
                    directoriesByWidth[width].Add(i);
                }
                else if (GetDescription().StartsWith("macro", StringComparison.OrdinalIgnoreCase))
                {
                    m_MacroDirectory = i;
                }
                else if (GetDescription().StartsWith("label", StringComparison.OrdinalIgnoreCase))
                {
                    m_LabelDirectory = i;
                }
            }

            m_LayerDirectories = directoriesByWidth.OrderByDescending(pair => pair.Key).Select(pair => pair.Value).ToList();
            for (int i = 0; i < m_LayerDirectories.Count; i++)
            {
                m_Tiff.SetDirectory(m_LayerDirectories[i][0]);
                int width = GetInt(TiffTag.IMAGEWIDTH);
                int tileWidth = GetInt(TiffTag.TILEWIDTH);
                int tileHeight = GetInt(TiffTag.TILELENGTH);
                m_Layers.Add(new LayerInfo
                {
                    Index = i,
                    Scale = (double)width / Width,
                    Rows = (GetInt(TiffTag.IMAGELENGTH) + tileHeight - 1) / tileHeight,
                    Cols = (width + tileWidth - 1) / tileWidth
                });
            }

            TierCount = m_LayerDirectories.Count > 0 ? m_LayerDirectories[0].Count : 0;
            EncryptType = File.Exists(LockFileName)
                ? (EncryptType)Enum.Parse(typeof(EncryptType), File.ReadAllLines(LockFileName)[0])
                : EncryptType.None;
        }

        #endregion

        #region properties

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int TileWidth { get; private set; }
        public int TileHeight { get; private set; }
        public int LayerCount { get { return m_Layers.Count; } }
        public int TierCount { get; private set; }
        public TileFormat TileFormat { get { return TileFormat.Jpeg; } }
        public EncryptType EncryptType { get; private set; }

        public double TierSpacing
        {
            get { return GetDescriptionNumber("TierSpacing"); }
        }

        /// <summary>
        /// Gets the background color as 0xRRGGBB; white when the file does not tell.
        /// </summary>
        public int BackgroundColor
        {
            get
            {
                string value = GetDescriptionValue("BackgroundColor");
                return value == null ? 0xFFFFFF : int.Parse(value, NumberStyles.HexNumber);
            }
        }

        private string LockFileName
        {
            get { return m_FileName + ".lock"; }
        }

        #endregion

        #region public methods

        public double GetScanObjective()
        {
            return GetDescriptionNumber("AppMag");
        }

        /// <summary>
        /// Gets the micrometres per pixel, or 0 when the file does not tell.
        /// </summary>
        public double GetScale()
        {
            return GetDescriptionNumber("MPP");
        }

        public string GetBarcode()
        {
            return GetDescriptionValue("Barcode");
        }

        public string GetBarcodeMetadataRaw()
        {
            return GetDescriptionValue("BarcodeMetadata");
        }

        public LayerInfo GetLayer(int layerIndex)
        {
            return m_Layers[layerIndex];
        }

        public long GetFileSize()
        {
            return new FileInfo(m_FileName).Length;
        }

        public byte[] GetTileData(int layerIndex, int row, int col)
        {
            return GetTierTileData(0, layerIndex, row, col);
        }

        public byte[] GetJpeg2kToJpegTileData(int layerIndex, int row, int col)
        {
            return GetTierTileData(0, layerIndex, row, col);
        }

        public byte[] GetJpeg2kToJpegTierTileData(int tierIndex, int layerIndex, int row, int col)
        {
            return GetTierTileData(tierIndex, layerIndex, row, col);
        }

        /// <summary>
        /// Gets a tile of a tier, decoded and encoded as a JPEG at full tile size.
        /// </summary>
        public byte[] GetTierTileData(int tierIndex, int layerIndex, int row, int col)
        {
            LayerInfo layer = m_Layers[layerIndex];
            short directory = m_LayerDirectories[layerIndex][tierIndex];
            if (row < 0 || row >= layer.Rows || col < 0 || col >= layer.Cols)
            {
                throw new ArgumentOutOfRangeException(row < 0 || row >= layer.Rows ? "row" : "col");
            }

            return ReadJpeg(directory, (tiff, width, height, raster) => tiff.ReadRGBATile(col * width, row * height, raster));
        }

        public byte[] GetMacroData()
        {
            return GetImageData(m_MacroDirectory);
        }

        public byte[] GetLabelData()
        {
            return GetImageData(m_LabelDirectory);
        }

        /// <summary>
        /// Unlocks the slide when it has no lock or the password matches it.
        /// </summary>
        public bool Descypt(string password)
        {
            if (File.Exists(LockFileName) && File.ReadAllLines(LockFileName)[1] != Hash(password))
            {
                return false;
            }

            m_Unlocked = true;
            return true;
        }

        /// <summary>
        /// Sets a new lock, or removes it for EncryptType.None, when the slide is not locked or
        /// oldPassword opens it. A new lock leaves the slide locked until Descypt.
        /// </summary>
        public bool Encrypt(string oldPassword, EncryptType newEncryptType, string newPassword)
        {
            if (!Descypt(oldPassword))
            {
                return false;
            }

            if (newEncryptType == EncryptType.None)
            {
                File.Delete(LockFileName);
            }
            else
            {
                File.WriteAllLines(LockFileName, new string[] { newEncryptType.ToString(), Hash(newPassword) });
                m_Unlocked = false;
            }

            EncryptType = newEncryptType;
            return true;
        }

        /// <summary>
        /// Gets the id of this stand-in's encryption library.
        /// </summary>
        public int LibraryID()
        {
            return 0;
        }

        public void Dispose()
        {
            m_Tiff.Dispose();
        }

        #endregion

        #region private methods

        private int GetInt(TiffTag tag)
        {
            FieldValue[] value = m_Tiff.GetField(tag);
            return value == null ? 0 : value[0].ToInt();
        }

        private string GetDescription()
        {
            FieldValue[] value = m_Tiff.GetField(TiffTag.IMAGEDESCRIPTION);
            return value == null ? string.Empty : value[0].ToString();
        }

        /// <summary>
        /// Gets the description's value of the key, or null when it has none.
        /// </summary>
        private string GetDescriptionValue(string key)
        {
            string value;
            return m_Description.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Gets the description's number of the key, or 0 when it has none.
        /// </summary>
        private double GetDescriptionNumber(string key)
        {
            double result;
            return double.TryParse(GetDescriptionValue(key), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        private byte[] GetImageData(short directory)
        {
            if (directory < 0)
            {
                return null;
            }

            return ReadJpeg(directory, (tiff, width, height, raster) => tiff.ReadRGBAImage(width, height, raster));
        }

        /// <summary>
        /// Reads a raster of the directory's tile size, or image size when it is not tiled, and
        /// encodes it as a JPEG. LibTiff gives the raster bottom row first, as R, G, B, A bytes.
        /// </summary>
        private byte[] ReadJpeg(short directory, Func<Tiff, int, int, int[], bool> read)
        {
            if (EncryptType != EncryptType.None && !m_Unlocked)
            {
                throw new UnauthorizedAccessException("The slide is locked: decrypt it first.");
            }

            int width, height;
            int[] raster;
            lock (m_Tiff)
            {
                m_Tiff.SetDirectory(directory);
                bool tiled = m_Tiff.IsTiled();
                width = GetInt(tiled ? TiffTag.TILEWIDTH : TiffTag.IMAGEWIDTH);
                height = GetInt(tiled ? TiffTag.TILELENGTH : TiffTag.IMAGELENGTH);
                raster = new int[width * height];
                if (!read(m_Tiff, width, height, raster))
                {
                    throw new IOException("Can't read directory " + directory + " of " + m_FileName + ".");
                }
            }

            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            using (MemoryStream stream = new MemoryStream())
            {
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                int[] line = new int[width];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int rgba = raster[(height - 1 - y) * width + x];
                        line[x] = (rgba & unchecked((int)0xFF00FF00)) | ((rgba & 0xFF) << 16) | ((rgba >> 16) & 0xFF);
                    }
                    Marshal.Copy(line, 0, data.Scan0 + y * data.Stride, width);
                }
                bitmap.UnlockBits(data);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        private static string Hash(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
            }
        }

        #endregion
    }
}
