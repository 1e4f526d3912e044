/*
 * Reads a slide whose metadata lives in an INI file and whose tiled image pyramid lives in a data
 * file read through MdsFile. It also serves side files in the slide folders. Construction resolves
 * every path through SlideNameParser and fills the properties from the INI first. When asked to,
 * or when the INI's width or height is below 10, it then opens the data file, whose values
 * override the INI and are written back to it. Tile reads go through m_MdsFile under m_LockObj.
 * Thumbnails and Capture decode tiles from a chosen pyramid layer and stitch them with GDI+.
 * Layers, ROIs, annotations, file size and the ROI flag are computed on first access and cached;
 * update methods replace those caches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
namespace Syvator.DigitalSlide
{
    /// <summary>
    /// The data file is held open from construction until Dispose. Members that call m_MdsFile rely
    /// on OpenMdsFile having run during construction.
    /// </summary>
    public class DigitalSlideFile : IDigitalSlideFile, IDisposable
    {
        #region Fields

        /// <summary>
        /// Source of every file and folder path the class reads or writes: the INI, the data file,
        /// the notes, the voice files, the case and capture folders.
        /// </summary>
        private SlideNameInfo m_NameInfo;
        private MdsFile m_MdsFile;
        private SlideINI m_SlideIni;
        /// <summary>
        /// When false, the data file is opened only if IsErrorIni reports unusable INI dimensions.
        /// </summary>
        private bool m_OpenMdsFile;
        /// <summary>
        /// Name of the subfolder, inside a case or capture folder, that holds reduced JPEG copies
        /// of large images.
        /// </summary>
        private string m_CaseThumbnailName = "thumbnail";
        #endregion

        #region Consturctor
        /// <summary>
        /// Opens the data file as well, so tile, layer and encryption members are available.
        /// </summary>
        public DigitalSlideFile(string fileName) : this(fileName, true)
	    { 
        }

        public DigitalSlideFile(string fileName, bool openMdsFile)
        {
            m_OpenMdsFile = openMdsFile;
            // The delegate is created before InitSlide, so BeginGetCellData can be used as soon as
            // the constructor returns.
            m_GetCellDataCallback = new GetCellDataCallback(this.GetCellData);
            // 初始化切片信息
            InitSlide(fileName);
        }
	    #endregion

        #region SlideInfo Private Methods

        /// <summary>
        /// The order matters. The INI values are read first because IsErrorIni tests the INI width
        /// and height. The data file then overrides them. The ThreeD flag is set last so it
        /// reflects the tier count after any override.
        /// </summary>
        private void InitSlide(string fileName)
        {
            m_NameInfo = SlideNameParser.GetSlideNames(fileName);

            m_SlideIni = new SlideINI(m_NameInfo.InfoIniName);
            Guid = m_SlideIni.GetGuid();
            ScanObjective = m_SlideIni.GetScanObjective();
            Scale = m_SlideIni.GetScale();

            this.SlideName = m_NameInfo.SlideName;
            this.MdsFileName = m_NameInfo.DataFileName;
            this.ScanMachine = m_SlideIni.GetScanMachineInfo();
            this.Barcode = m_SlideIni.GetBarcode();
            this.BarcodeMetadata = m_SlideIni.GetBarcodeMetadata();
            this.ScanRegion = m_SlideIni.GetScanRegion();
            this.Width = m_SlideIni.GetWidth();
            this.Height = m_SlideIni.GetHeight();
            this.CreateTime = ReadCreateTime();
            this.TierCount = m_SlideIni.GetTierCount();
            this.TierSpacing = m_SlideIni.GetTierSpace();

            // Example: an INI with Width 0 forces the data file open even when openMdsFile is
            // false, so the real size can be read and written back.
            if (m_OpenMdsFile ||IsErrorIni())
            {
                OpenMdsFile(m_NameInfo.DataFileName);
            }

            // Any slide with two or more tiers is flagged as 3D. The ROI flag below is added to
            // the same value, so both flags can be set together.
            if (this.TierCount > 1)
            {
                this.SlideType |= SlideType.ThreeD;        
            }

            // Reading IsROI here runs its directory scan during construction and caches the
            // result.
            if (this.IsROI)
            {
                this.SlideType |= SlideType.ROI;        
            }

        }

        /// <summary>
        /// Returns true when either dimension is under 10 pixels. Example: 5000 by 8 is treated as
        /// broken, while 10 by 10 passes.
        /// </summary>
        private bool IsErrorIni()
        {
            if (this.Width < 10 || this.Height < 10)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For a single-file slide the size is the data file's length, or 0 when that file is
        /// missing. Otherwise it is the sum of every file under the slide folder, including nested
        /// subfolders.
        /// </summary>
        private long CalculateFileSize()
        {
            long fileSize = 0;

            if (m_NameInfo.IsOneFile)
            {
                if (File.Exists(m_NameInfo.DataFileName))
                {
                    FileInfo fileInfo = new FileInfo(m_NameInfo.DataFileName);
                    fileSize = fileInfo.Length;
                }
            }
            else
            {
                string[] allFiles = Directory.GetFiles(m_NameInfo.SlideDirName, "*", SearchOption.AllDirectories);
                foreach (var fileName in allFiles)
                {
                    FileInfo fileInfo = new FileInfo(fileName);

                    fileSize += fileInfo.Length;
                }
            }

            return fileSize;
        }

        /// <summary>
        /// Tries the INI's text form first and falls back to a numeric count of seconds. If neither
        /// yields a usable value, it falls back to the current time, so the result is never an
        /// unset DateTime.
        /// </summary>
        private DateTime ReadCreateTime()
        {
            string createTimeText = m_SlideIni.GetCreateTimeText();
            DateTime createTime;
            if (DateTime.TryParse(createTimeText, out createTime))
            {
                return createTime;
            }
            else
            {
                long createTimeValue = m_SlideIni.GetCreateTime();
                // Only values inside the open range from 0 to 253402300800 are converted; zero,
                // negatives and larger values go to DateTime.Now.
                if ((createTimeValue < 253402300800L) && (createTimeValue > 0L))
                {
                    // Seconds are counted from m_baseTime in UTC, then shifted to local time.
                    // Example: 3600 becomes one hour after m_baseTime, shown in the machine's
                    // zone.
                    createTime = m_baseTime.AddSeconds(createTimeValue);
                    createTime = createTime.ToLocalTime();
                    return createTime;
                }
                else
                {
                    return DateTime.Now;
                }
            }
        }

        /// <summary>
        /// The encryption type is read before InitMdsData so it is set even though the rest of the
        /// header is copied afterwards.
        /// </summary>
        private void OpenMdsFile(string dataFileName)
        {
            this.m_MdsFile = new MdsFile(dataFileName);
            this.EncryptType = m_MdsFile.EncryptType;
            InitMdsData();
        }

        /// <summary>
        /// Data-file values take precedence over the INI. Width, height and tier count are written
        /// back to the INI only when they differ, and the scan objective and scale are replaced
        /// only by positive values. The barcode and its metadata are taken from the data file only
        /// when the INI had none, and are saved to the INI when that yields a non-empty string.
        /// </summary>
        private void InitMdsData()
        {
            this.LayerCount = m_MdsFile.LayerCount;
            // Example: INI width 0 and data-file width 40000 sets Width to 40000 and stores 40000
            // in the INI, so later constructions pass IsErrorIni.
            if (this.Width != m_MdsFile.Width)
            {
                this.Width = m_MdsFile.Width;
                m_SlideIni.SetWidth(this.Width);
            }

            if (this.Height != m_MdsFile.Height)
            {
                this.Height = m_MdsFile.Height;
                m_SlideIni.SetHeight(this.Height);
            }

            this.TileWidth = m_MdsFile.TileWidth;
            this.TileHeight = m_MdsFile.TileHeight;

            this.TileFormat = m_MdsFile.TileFormat;

            if (this.TierCount != m_MdsFile.TierCount)
            {
                this.TierCount = m_MdsFile.TierCount;
                m_SlideIni.SetTierCount(this.TierCount);
            }

            this.TierSpacing = m_MdsFile.TierSpacing;
            this.BackgroundColor = m_MdsFile.BackgroundColor;

            // A zero or negative value from the data file keeps the INI's value rather than
            // clearing it.
            var mdsScanObjective = m_MdsFile.GetScanObjective();
            if (mdsScanObjective > 0)
            {
                this.ScanObjective = mdsScanObjective;
            }

            var mdsScale = m_MdsFile.GetScale();
            if (mdsScale > 0)
            {
                this.Scale = mdsScale;
            }

            // An INI barcode always wins; the data file is consulted only to fill an empty one.
            if (string.IsNullOrEmpty(this.Barcode))
            {
                this.Barcode = m_MdsFile.GetBarcode();
                if (!string.IsNullOrEmpty(this.Barcode))
                {
                    m_SlideIni.SetBarcode(this.Barcode);
                }
            }

            if (string.IsNullOrEmpty(this.BarcodeMetadata))
            {
                this.BarcodeMetadata = m_MdsFile.GetBarcodeMetadataRaw();
                if (!string.IsNullOrEmpty(this.BarcodeMetadata))
                {
                    m_SlideIni.SetBarcodeMetadata(this.BarcodeMetadata);
                }
            }
        }

        /// <summary>
        /// Builds one LayerInfo per layer index from 0 to LayerCount - 1. When LayerCount is 0 the
        /// result is an empty array.
        /// </summary>
        private LayerInfo[] GetLevels()
        {
            LayerInfo[] layers = new LayerInfo[LayerCount];
            for (int i = 0; i < LayerCount; i++)
            {
                layers[i] = m_MdsFile.GetLayer(i);
            }

            return layers;
        }

        private ROI[] GetROIs()
        {
            return m_SlideIni.GetROIs().ToArray();
        }

        private Annotation[] GetAnnotations()
        {        
            if(File.Exists(this.m_NameInfo.NotesName))
            {
                AnnotationDocument document = new AnnotationDocument(this.m_NameInfo.NotesName, this.Scale);
                return document.GetAllAnnotations();
            }

            return new Annotation[]{};
        }

        /// <summary>
        /// Walks from the last layer toward index 0 and returns the first layer whose full-slide
        /// pixel size meets both requested limits. Example: a 40000 by 20000 slide with layer
        /// scales 1, 0.25, 0.0625 and 0.015625 and a 200 by 200 request is checked from the last
        /// layer. The first layer checked is 625 by 312.5, which already fits, so it is chosen.
        /// </summary>
        private LayerInfo GetThumbnailLayer(int width, int height)
        {
            for (int i = Layers.Length - 1; i >= 0; i--)
            {
                var layer = Layers[i];
                double layerWidth = layer.Scale * Width;
                double layerHeight = layer.Scale * Height;
                if (layerWidth >= width && layerHeight >= height)
                {
                    return layer; 
                }
            }

            // When no layer meets the limits, layer 0 is used.
            return Layers[0];
        }

        /// <summary>
        /// Decodes every tile of the layer and paints it, at native size, at its grid position on a
        /// 24-bit canvas of the layer's truncated pixel size. The parts of edge tiles that extend
        /// past the canvas are clipped by the bitmap bounds.
        /// </summary>
        private Bitmap GetLayerImage(LayerInfo layer)
        {

            int layerWidth = (int)(layer.Scale * Width);
            int layerHeight = (int)(layer.Scale * Height);

            // Integer division picks the middle focal plane. Example: 5 tiers gives index 2, 4
            // tiers gives 2, and 1 tier gives 0.
            int middleTierIndex = TierCount / 2;
            Bitmap layerImage = new Bitmap(layerWidth, layerHeight, PixelFormat.Format24bppRgb);

            using (Graphics graphics = Graphics.FromImage(layerImage))
            {
                for (int row = 0; row < layer.Rows; row++)
                {
                    for (int col = 0; col < layer.Cols; col++)
                    {
                        byte[] tileData = GetJpeg2kToJpegTierCellData(middleTierIndex, layer.Index, row, col);
                        using (Bitmap img = BufferToImage(tileData))
                        {
                            int x = TileWidth * col;
                            int y = TileHeight * row;
                            graphics.DrawImage(img, x, y);
                        }
                    }
                }
            }

            return layerImage;
        }

        private Bitmap BufferToImage(byte[] buffer)
        {
            // GDI+ reads the stream for as long as the bitmap lives, so it is left open. A
            // MemoryStream holds no unmanaged resource and needs no Dispose.
            MemoryStream stream = new MemoryStream(buffer);
            Bitmap bitmap = new Bitmap(stream);
            return bitmap;
        }

        /// <summary>
        /// Returns the layer with the highest index whose Scale is strictly greater than the
        /// requested scale. Index 0 is never tested and serves as the fallback. Example: with
        /// scales 1, 0.5 and 0.25 and a request of 0.3, index 2 fails and index 1 (0.5) is
        /// returned.
        /// </summary>
        private LayerInfo GetCaptureLayer(double scale)
        {
            for (int i = Layers.Length - 1; i > 0; i--)
            {
                var layer = Layers[i];
                if (layer.Scale > scale)
                {
                    return layer;
                }
            }

            return Layers[0];
        }

        /// <summary>
        /// x and y are in full-resolution pixels. width and height are output pixels at the
        /// requested scale, so they are divided by scale before being mapped into the capture
        /// layer. Example: layer scale 0.5, scale 0.3, x 1000 and width 300 give a rectangle
        /// starting at 500 with width 500.
        /// </summary>
        private Rectangle GetCaptureRect(LayerInfo captureLayer, double scale, int x, int y, int width, int height)
        {
            return new Rectangle(
                        (int)(captureLayer.Scale * x),
                        (int)(captureLayer.Scale * y),
                        (int)(captureLayer.Scale * width / scale),
                        (int)(captureLayer.Scale * height / scale));
        }

        /// <summary>
        /// Converts the layer-pixel rectangle into an inclusive range of tile rows and columns,
        /// clamped to the layer grid. Example: rectangle (300, 600, 500, 200) with 256-pixel tiles
        /// gives rows 2 to 3 and columns 1 to 3.
        /// </summary>
        private CaptureRange GetCaptureRange(LayerInfo layer, Rectangle rect)
        {
            CaptureRange range = new CaptureRange();
            range.StartRow = rect.Y / TileHeight;
            range.EndRow = (rect.Y + rect.Height) / TileHeight;
            range.StartCol = rect.X / TileWidth;
            range.EndCol = (rect.X + rect.Width) / TileWidth;

            if (range.StartRow < 0)
            {
                range.StartRow = 0;
            }

            if (range.StartCol < 0)
            {
                range.StartCol = 0;
            }

            // Only the end values are clamped against the grid, so a rectangle reaching past the
            // slide reads just the tiles that exist.
            if (range.EndRow >= layer.Rows)
            {
                range.EndRow = layer.Rows - 1;
            }

            if (range.EndCol >= layer.Cols)
            {
                range.EndCol = layer.Cols - 1;
            }

            return range;
        }

        /// <summary>
        /// Returns the source size unchanged when it is already smaller than both limits. Otherwise
        /// it fits the width first, then the height, keeping the aspect ratio with integer
        /// division. Example: 1000 by 500 with limits 200 by 200 gives 200 by 100. Example: 300 by
        /// 900 first becomes 200 by 600, then 66 by 200.
        /// </summary>
        internal static Size CalculateThumbnailSize(Size layerImageSize, int maxWidth, int maxHeight)
        {
            Size thumbnailSize = layerImageSize;
            // The test is strict, so an image exactly equal to a limit goes through the scaling
            // steps, which leave it unchanged.
            if (layerImageSize.Width < maxWidth && layerImageSize.Height < maxHeight)
            {
                return layerImageSize;
            }

            // A limit of zero or less leaves that axis unconstrained, which is how
            // CreateThumbnailImage accepts a single limit.
            if (maxWidth > 0 && layerImageSize.Width > maxWidth)
            {
                thumbnailSize.Width = maxWidth;
                thumbnailSize.Height = layerImageSize.Height * maxWidth / layerImageSize.Width;
            }

            if (maxHeight > 0 && thumbnailSize.Height > maxHeight)
            {
                int temp = thumbnailSize.Height;
                thumbnailSize.Height = maxHeight;
                thumbnailSize.Width = thumbnailSize.Width * maxHeight / temp;
            }

            return thumbnailSize;
        }

        /// <summary>
        /// Returns Rectangle.Empty for interior tiles. For a tile in the last row or last column,
        /// it returns the region of that tile that lies inside the slide, measured from the tile's
        /// top-left corner.
        /// </summary>
        private Rectangle GetCropedRect(int row, int col, LayerInfo layer)
        {
            Rectangle cropedRect = Rectangle.Empty;

            int lastRow = layer.Rows - 1;
            int lastCol = layer.Cols - 1;
            if (row < lastRow && col < lastCol)
            {
                return cropedRect;
            }

            // The overhang is the grid's total extent minus the layer's real size. Example: 4
            // columns of 256 pixels over a 900-pixel layer width leave 256 - (1024 - 900) = 132
            // valid pixels in the last column.
            int lastTileWidth = TileWidth - (TileWidth * layer.Cols - (int)(Width * layer.Scale));
            int lastTileHeigth = TileHeight - (TileHeight * layer.Rows - (int)(Height * layer.Scale));
            // A zero width or height would make an unusable crop rectangle, so it is raised to one
            // pixel.
            if (lastTileWidth == 0)
            {
                lastTileWidth = 1;
            }

            if (lastTileHeigth == 0)
            {
                lastTileHeigth = 1;
            }

            // The corner tile is cropped on both axes; other last-row tiles keep their full width,
            // and last-column tiles keep their full height.
            if (row == lastRow && col == lastCol)
            {
                cropedRect = new Rectangle(0, 0, lastTileWidth, lastTileHeigth);
            }
            else if (row == lastRow)
            {
                cropedRect = new Rectangle(0, 0, TileWidth, lastTileHeigth);
            }
            else
            {
                cropedRect = new Rectangle(0, 0, lastTileWidth, TileHeight);
            }

            return cropedRect;
        }

	    #endregion

        #region IDigitalSlideFile Interface Implementations

        public string Guid { get; private set; }
		public string SlideName { get; private set; }

        /// <summary>
        /// A single-file slide is identified by its data file path, and any other slide by its
        /// folder.
        /// </summary>
        public string SlideFullName
        {
            get 
            {
                if (m_NameInfo.IsOneFile)
                {
                    return m_NameInfo.DataFileName;
                }
                else
                {
                    return m_NameInfo.SlideDirName;
                }
            }
        }

		public string MdsFileName { get; private set; }
		public string ScanMachine { get; private set; }
		public string Barcode { get; private set; }
		public string BarcodeMetadata { get; private set; }
		public int LayerCount { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int TileWidth { get; private set; }
		public int TileHeight { get; private set; }
		public TileFormat TileFormat { get; private set; }
		public EncryptType EncryptType { get; private set; }

        /// <summary>
        /// The value -1 means not yet computed. A computed value of 0 is cached too, so an empty
        /// slide is not measured again.
        /// </summary>
        private long m_fileSize = -1;
        public long FileSize 
        { 
            get
            {
                if (m_fileSize < 0)
                {
                    if (this.m_MdsFile != null)
                    {
                        m_fileSize = this.m_MdsFile.GetFileSize();
                    }

                    // When the data file is not open or reports a size of zero or less, the size
                    // is measured from the file system instead.
                    if (m_fileSize <= 0)
                    {
                        m_fileSize = this.CalculateFileSize();
                    }
                }

                return m_fileSize;
            }         
        }
        
        public double ScanObjective { get; private set; }
        public double Scale { get; private set; }
		public RectangleF ScanRegion { get; private set; }
		public int BackgroundColor { get; private set; }
		public DateTime CreateTime { get; private set; }

        private bool m_isRoiLoaded;
        private bool m_isRoi;
		/// <summary>
		/// A slide counts as ROI when the data file's folder contains at least one subdirectory
		/// whose name starts with "link". The scan runs once and is cached.
		/// </summary>
		public bool IsROI
		{
			get
			{
				if (!m_isRoiLoaded)
				{ 
				    FileInfo file = new FileInfo(m_NameInfo.DataFileName);
				    DirectoryInfo[] dirs = file.Directory.GetDirectories("link*"); 
                    if (dirs.Length > 0)
                    {
                        m_isRoi = true;
                    }
                    else
                    {
                        m_isRoi = false;
                    }

                    m_isRoiLoaded = true;
				}

			    return m_isRoi;
			}
		}
		
        public SlideType SlideType { get; private set; }
        
        private LayerInfo[] m_Layers;
        /// <summary>
        /// Built from the data file on first access and reused afterwards. GetLayer reads the data
        /// file directly instead of this cache.
        /// </summary>
        public LayerInfo[] Layers
        {
            get
            {
                if (m_Layers == null)
                {
                    m_Layers = GetLevels();
                }

                return m_Layers;
            }
        }

        public int TierCount { get; private set; }
		public double TierSpacing { get; private set; }
		/// <summary>
		/// Wraps GetCellData so BeginGetCellData and EndGetCellData can run it through delegate
		/// BeginInvoke and EndInvoke.
		/// </summary>
		private GetCellDataCallback m_GetCellDataCallback;

        private ROI[] m_ROIs;
        /// <summary>
        /// Read from the INI on first access. UpdateROIs replaces the cache; setting it to null
        /// makes the next access read the INI again.
        /// </summary>
        public ROI[] ROIs
        {
            get
            {
                if (m_ROIs == null)
                {
                    m_ROIs = GetROIs();
                }

                return m_ROIs;
            }
        }

        private Annotation[] m_Annotations;
        /// <summary>
        /// Parsed from the notes file on first access. An empty array is cached when that file does
        /// not exist.
        /// </summary>
        public Annotation[] Annotations
        {
            get
            {
                if (m_Annotations == null)
                {
                    m_Annotations = GetAnnotations(); 
                }

                return m_Annotations;
            }
        }

        /// <summary>
        /// 解密切片
        /// </summary>
        /// <param name="password">解密密钥</param>
        /// <returns>返回解密是否成功</returns>
        public bool Decrypt(string password)
        {
            // After a successful decryption the properties are refreshed from the data file
            // through InitMdsData. On failure the properties are left untouched.
            bool success = m_MdsFile.Descypt(password);                
            if (success)
            {
                InitMdsData();
            }

            return success;
        }

        /// <summary>
        /// 加密 
        /// </summary>
        /// <param name="oldPassword">原始密码</param>
        /// <param name="newEncryptType">加密类型</param>
        /// <param name="newPassword">加密密码</param>
        /// <returns>返回加密是否成功</returns>
        public bool Encrypt(string oldPassword, EncryptType newEncryptType, string newPassword)
        {
            return m_MdsFile.Encrypt(oldPassword, newEncryptType, newPassword);
        }

        /// <summary>
        /// 获取加密库标识
        /// </summary>
        public int GetEncryptLibraryID()
        {
            return m_MdsFile.LibraryID();
        }

        public ISubImage OpenSubImage(int imageId)
        {
            return new SubImage(this, imageId);
        }

        /// <summary>
        /// The index is checked against LayerCount, which stays 0 until the data file is opened.
        /// </summary>
        public LayerInfo GetLayer(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= this.LayerCount)
            {
                throw new ArgumentOutOfRangeException("layerIndex");
            }

            return m_MdsFile.GetLayer(layerIndex);
        }

        /// <summary>
        /// Every tile read holds m_LockObj, so calls from several threads reach m_MdsFile one at a
        /// time.
        /// </summary>
        public byte[] GetCellData(int layerIndex, int row, int col)
        {
            byte[] buffer;
            lock (m_LockObj)
            {
                buffer = m_MdsFile.GetTileData(layerIndex, row, col);
            }

            return buffer;
        }

        /// <summary>
        /// Edge tiles are decoded, cut to the part inside the slide and re-encoded as JPEG.
        /// Interior tiles return the same array that was passed in, and null input returns null.
        /// </summary>
        public byte[] CropTile(int layerIndex, int row, int col, byte[] buffer)
        { 
            if (buffer == null)
            {
                return null;
            }        

            LayerInfo layer = this.Layers[layerIndex];
            Rectangle cropedRect = GetCropedRect(row, col, layer);
            if (cropedRect != Rectangle.Empty)
            {
                byte[] result;

                MemoryStream sourceStream = null;
                Bitmap sourceImage = null;
                Bitmap cropedImage = null;
                MemoryStream cropedStream = null;
                try
                {
                    sourceStream = new MemoryStream(buffer);
                    sourceImage = new Bitmap(sourceStream);
                    // Cloning to 24-bit RGB drops any alpha before the JPEG encode.
                    cropedImage = sourceImage.Clone(cropedRect, PixelFormat.Format24bppRgb);
                    cropedStream = new MemoryStream();
                    cropedImage.Save(cropedStream, ImageFormat.Jpeg);
                    result = cropedStream.ToArray();
                }
                finally
                {
                    if (cropedImage != null) cropedImage.Dispose();
                    if (cropedStream != null) cropedStream.Dispose();
                    if (sourceImage != null) sourceImage.Dispose();
                    if (sourceStream != null) sourceStream.Dispose();
                }

                return result;
            }
            else
            {
                return buffer;
            }
        }

        /// <summary>
        /// Same locking as GetCellData, but returns the data-file tile in JPEG form. The stitching
        /// code decodes these bytes with GDI+.
        /// </summary>
        public byte[] GetJpeg2kToJpegCellData(int layerIndex, int row, int col)
        {
            byte[] buffer;
            lock (m_LockObj)
            {
                buffer = m_MdsFile.GetJpeg2kToJpegTileData(layerIndex, row, col);
            }

            return buffer;
        }

        public byte[] GetTierCellData(int tierIndex, int layerIndex, int row, int col)
        {
            byte[] buffer;
            lock (m_LockObj)
            {
                buffer = m_MdsFile.GetTierTileData(tierIndex, layerIndex, row, col);
            }

            return buffer;
        }

        public byte[] GetJpeg2kToJpegTierCellData(int tierIndex, int layerIndex, int row, int col)
        {
            byte[] buffer;
            lock (m_LockObj)
            {
                buffer = m_MdsFile.GetJpeg2kToJpegTierTileData(tierIndex, layerIndex, row, col);
            }

            return buffer;
        }

		/// <summary>
		/// The returned IAsyncResult must be passed to EndGetCellData to get the tile bytes.
		/// </summary>
		public IAsyncResult BeginGetCellData(int layerIndex, int row, int col, AsyncCallback callback, Object  asyncState)
		{
			return m_GetCellDataCallback.BeginInvoke(layerIndex, row, col, callback, asyncState);
		}

		public byte[] EndGetCellData(IAsyncResult asyncResult)
		{
			return m_GetCellDataCallback.EndInvoke(asyncResult);
		}

        /// <summary>
        /// 获取切片缩略图
        /// </summary>
        /// <returns>缩略图数据</returns>
        public byte[] GetThumbnail()
        {
            // Lookup order: 1.jpg, then 1.jpeg, then 1.bmp in the slide folder, and finally a 200
            // by 200 thumbnail generated from the tiles.
            string storedImagePath = null;
            string imagePath = Path.Combine(m_NameInfo.SlideDirName, "1.jpg");
            if (File.Exists(imagePath))
            {
                storedImagePath = imagePath;
            }
            else
            {

                imagePath = Path.Combine(m_NameInfo.SlideDirName, "1.jpeg");
                if (File.Exists(imagePath))
                {
                    storedImagePath = imagePath;
                }
            }

            if (!string.IsNullOrEmpty(storedImagePath))
            {
                return File.ReadAllBytes(storedImagePath);
            }

            // A bitmap thumbnail is converted to JPEG and saved beside it as 1.jpg. Later calls
            // then return that file from the first branch.
            imagePath = Path.Combine(m_NameInfo.SlideDirName, "1.bmp");
            if (File.Exists(imagePath))
            {
                using (var image = Image.FromFile(imagePath))
                {
                    try
                    {
                        var newImagePath = Path.ChangeExtension(imagePath, "jpg");
                        image.Save(newImagePath, ImageFormat.Jpeg);
                        return File.ReadAllBytes(newImagePath);
                    }
                    catch
                    {
                        // When the JPEG cannot be written to disk, it is encoded in memory and
                        // returned without being saved.
                        using (var stream = new MemoryStream())
                        {
                            image.Save(stream, ImageFormat.Jpeg);
                            return stream.ToArray();
                        }      
                    }
                }
            }

            using (var thumbnailImage = CreateThumbnailImage(200, 200))
            {
                if (thumbnailImage != null)
                {
                    // The generated thumbnail is written to the slide data folder before its bytes
                    // are read back.
                    var path = Path.Combine(m_NameInfo.SlideDataDir, "1.jpg");   
                    thumbnailImage.Save(path, ImageFormat.Jpeg);
                    return File.ReadAllBytes(path);
                }

                return null;
            }
        }

        /// <summary>
        /// Renders the best-fitting layer in full, then scales it down into a new bitmap within the
        /// limits.
        /// </summary>
        public Image CreateThumbnailImage(int maxWidth, int maxHeight)
        {
            // At least one limit must be positive. A non-positive value for the other leaves that
            // axis free.
            if (maxWidth <= 0 && maxHeight <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            Bitmap thumbnailImage = null;
            LayerInfo layer = GetThumbnailLayer(maxWidth, maxHeight);
            using (Bitmap layerImage = GetLayerImage(layer))
            {
                Size thumbnailSize = CalculateThumbnailSize(layerImage.Size, maxWidth, maxHeight);
                thumbnailImage = new Bitmap(thumbnailSize.Width, thumbnailSize.Height);
                Rectangle destRect = new Rectangle(0, 0, thumbnailSize.Width, thumbnailSize.Height);
                using (Graphics graphics = Graphics.FromImage(thumbnailImage))
                {
                    graphics.DrawImage(layerImage, destRect);
                }
            }

            return thumbnailImage;
        }

        public Image Capture(double scale, int x, int y, int width, int height)
        {
            return this.Capture(scale, x, y, width, height, null);
        }

        public Image Capture(double scale, int x, int y, int width, int height, int tierIndex)
        {
            return this.Capture(scale, x, y, width, height, (int?)tierIndex);
        }

        /// <summary>
        /// The output has exactly width by height pixels at the given scale. When tierIndex is
        /// null, the tile is read without a tier; otherwise that focal plane is read.
        /// </summary>
        private Image Capture(double scale, int x, int y, int width, int height, int? tierIndex)
        {
            LayerInfo captureLayer = GetCaptureLayer(scale);
            Rectangle captureRect = GetCaptureRect(captureLayer, scale, x, y, width, height);
            CaptureRange captureRange = GetCaptureRange(captureLayer, captureRect);
            // Tile positions are mapped from layer pixels into output pixels by the factor scale /
            // captureLayer.Scale and made relative to the output origin. Example: 256-pixel tiles,
            // scale 0.3, layer scale 0.5 and x 1000 give a factor of 0.6 and a start column of 1.
            // The paint start is then 153 and paintX 300, so the first tile is drawn at -147.
            int paintStartX = (int)(captureRange.StartCol * TileWidth * scale / captureLayer.Scale);
            int paintStartY = (int)(captureRange.StartRow * TileHeight * scale / captureLayer.Scale);
            int paintX = (int)(x * scale);
            int paintY = (int)(y * scale);
            int paintOffsetX = paintStartX - paintX;
            int paintOffsetY = paintStartY - paintY;
            // Each tile covers this many output pixels. Truncation can leave one-pixel gaps
            // between neighbours, which the padding below offsets when enlarging.
            int paintTileWidth = (int)(TileWidth * scale / captureLayer.Scale);
            int paintTileHeight = (int)(TileHeight * scale / captureLayer.Scale);

            int patchWidth = paintTileWidth;
            int patchHeight = paintTileHeight;

            // Example: scale 4 adds 2 pixels to each interior tile's drawn size.
            if (scale > 1)
            {
                //放大情况下在瓦片图周边加上富裕像素防止切片出来的图像拉伸空白 
                patchWidth += (int)(scale / 2);
                patchHeight += (int)(scale / 2);
            }

            // Pixels with no tile beneath them, such as the area past the slide edge, stay
            // WhiteSmoke.
            Image image = new Bitmap(width, height);
            Graphics graphics = Graphics.FromImage(image);
            // Nearest-neighbour sampling keeps enlarged tiles sharp instead of smoothing them.
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            graphics.FillRectangle(Brushes.WhiteSmoke, 0, 0, image.Width, image.Height);
            for (int row = captureRange.StartRow; row <= captureRange.EndRow; row++)
            {
                for (int col = captureRange.StartCol; col <= captureRange.EndCol; col++)
                {
                    byte[] buffer;
                    if (tierIndex.HasValue)
                    {
                        buffer = GetJpeg2kToJpegTierCellData(tierIndex.Value, captureLayer.Index, row, col);
                    }
                    else
                    {
                        buffer = GetJpeg2kToJpegCellData(captureLayer.Index, row, col);
                    }
                    using (Image tileImage = BufferToImage(buffer))
                    {
                        // Tiles are placed on a fixed grid from the first tile's offset, so
                        // drawing stays aligned even when individual tile bitmaps differ in size.
                        int paintX1 = paintOffsetX + paintTileWidth * (col - captureRange.StartCol);
                        int paintY1 = paintOffsetY + paintTileHeight * (row - captureRange.StartRow);
                        // Edge tiles are drawn from their valid region only, without padding, so
                        // the area past the slide is not painted.
                        Rectangle cropedRect = GetCropedRect(row, col, captureLayer);
                        if (cropedRect == Rectangle.Empty)
                        {
                            Rectangle destRect = new Rectangle(paintX1, paintY1, patchWidth, patchHeight);
                            graphics.DrawImage(tileImage, destRect);
                        }
                        else
                        {
                            int cropedTileWidth = (int)(cropedRect.Width * scale / captureLayer.Scale);
                            int cropedTileHeight = (int)(cropedRect.Height * scale / captureLayer.Scale);
                            Rectangle destRect = new Rectangle(paintX1, paintY1, cropedTileWidth, cropedTileHeight);
                            graphics.DrawImage(tileImage, destRect, cropedRect, GraphicsUnit.Pixel);
                        }
                    }
                }
            }

            graphics.Dispose();
            return image;
        }

        /// <summary>
        /// Negative IDs return null without searching. Otherwise the first ROI with a matching ID
        /// is returned, or null when none matches.
        /// </summary>
        public ROI GetROI(int linkId)
        {
            if (linkId < 0)
            {
                return null;
            }

            foreach (var roi in this.ROIs)
            {
                if (roi.ID == linkId)
                {
                    return roi;
                }
            }

            return null;
        }       

        /// <summary>
        /// A null array is stored as a count of 0. The cache is then set to null, so the next ROIs
        /// access reads the INI again.
        /// </summary>
        public void UpdateROIs(ROI[] roiArray)
        {
            int roiCount = roiArray == null ? 0 : roiArray.Length;
            // Reading ROIs here loads the current list if it is not cached yet, so the entries
            // being removed are the ones already in the INI.
            m_SlideIni.DeleteROIs(this.ROIs);
            m_SlideIni.UpdateROICount(roiCount);
            if (roiArray != null)
            {
                m_SlideIni.UpdateROIs(roiArray);
            }

            m_ROIs = roiArray;
        }

        /// <summary>
        /// Null is saved as an empty annotation list. The array that was passed in becomes the
        /// cache.
        /// </summary>
        public void UpdateAnnotations(Annotation[] annotationList)
        {
            if (annotationList == null)
            {
                annotationList = new Annotation[]{};
            }

            AnnotationDocument document = new AnnotationDocument(this.m_NameInfo.NotesName,this.Scale);
            document.SaveAnnotations(annotationList);
            this.m_Annotations = annotationList;
        }

        /// <summary>
        /// path is relative to the slide folder. A rooted or ".." path that resolves outside that
        /// folder makes EnsureInsideDirectory throw before any file is touched.
        /// </summary>
        public void UpdateVoiceFile(string path, byte[] data)
        {

            string filePath = EnsureInsideDirectory(m_NameInfo.SlideDirName, Path.Combine(m_NameInfo.SlideDirName, path));
            // The delete and write happen under the same lock as tile reads, so concurrent calls
            // do not interleave on the file.
            lock (m_LockObj)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                File.WriteAllBytes(filePath, data);
            }
        }

        /*读取文本语音标注语音文件*/
        public byte[] ReadVoiceFile(string path)
        {
            // Returns null when the resolved file does not exist. Paths outside the slide folder
            // throw.
            string filePath = EnsureInsideDirectory(m_NameInfo.SlideDirName, Path.Combine(m_NameInfo.SlideDirName, path));
            if (File.Exists(filePath))
            {
                return File.ReadAllBytes(filePath);
            }
            return null;
        }

        /*读取文本标注*/
        public string ReadAnnotationDocument()
        {
            if (File.Exists(m_NameInfo.NotesName))
            {
                return File.ReadAllText(m_NameInfo.NotesName);
            }
            return string.Empty;
        }

        /*写入文本标注*/
        public void UpdateAnnotationDocument(string docText)
        {
            // The annotation cache is rebuilt from the text just written, under the lock, so
            // readers do not see a cache that disagrees with the file.
            lock (m_LockObj)
            {
                File.WriteAllText(m_NameInfo.NotesName, docText);
                m_Annotations = GetAnnotations();
            }
        }

        /*读取图像调整*/
        public string ReadImageAdjustmentDocument()
        {
            if (File.Exists(m_NameInfo.ImageAdjustment))
            {
                return File.ReadAllText(m_NameInfo.ImageAdjustment);
            }
            return string.Empty;
        }

        /*写入图像调整记录*/
        public void UpdateImageAdjustmentDocument(string docContent)
        {
            lock (m_LockObj)
            {
                File.WriteAllText(m_NameInfo.ImageAdjustment, docContent);
            }
        }

        /// <summary>
        /// 获取切片预览图
        /// </summary>
        /// <param name="orientation">横向/纵向</param>
        /// <param name="maxWidth">最大宽度</param>
        /// <param name="maxHeight">最大高度</param>
        /// <returns>预览图数据</returns>
        public byte[] GetProfileImage(Orientation orientation = Orientation.Original, int maxWidth = -1, int maxHeight = -1)
        {
            // Returns null when slide.jpg is absent. With the default arguments the stored bytes
            // are returned without decoding.
            var imageFilePath = Path.Combine(m_NameInfo.SlideDirName, "slide.jpg");
            if (!File.Exists(imageFilePath))
            {
                return null;
            }

            if ((orientation == Orientation.Original) && maxWidth == -1 && maxHeight == -1)
            {
                //不需要旋转和缩放时直接返回原始图片
                return File.ReadAllBytes(imageFilePath);
            }

            bool doRotate = false;
            bool doScale = false;

            //读取图片大小
            Size size = Utils.GetJpegImageSize(imageFilePath);

            //判断图片是否需要旋转
            if (((orientation == Orientation.Horizontal) && (size.Width < size.Height)) ||
                ((orientation == Orientation.Vertical) && (size.Height < size.Width)))
            {
                // A rotation is needed only when the requested orientation disagrees with the
                // image's aspect. A square image is never rotated.
                doRotate = true;
            }

            //判断图片是否需要缩放
            if (((maxWidth > 0) && (size.Width > maxWidth)) ||
                ((maxHeight > 0) && (size.Height > maxHeight)))
            {
                // Only positive limits are checked, so 0 or -1 leaves that axis free.
                doScale = true;
            }

            if (!doScale && !doRotate)
            {
                return File.ReadAllBytes(imageFilePath);
            }

            //需要缩放或旋转
            Image image = Image.FromFile(imageFilePath);
            // Without scaling, newImage and image are the same object, and the rotation below
            // changes the loaded image itself.
            Image newImage = image;
            MemoryStream newStream = null;
            try
            {
                //缩放
                if (doScale)
                {
                    newImage = Utils.ScaleImage(image, maxWidth, maxHeight);
                }

                //旋转
                if (doRotate)
                {
                    // Rotates a quarter turn clockwise; the turn is the same whichever orientation
                    // was requested.
                    newImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }

                newStream = new MemoryStream();
                newImage.Save(newStream, ImageFormat.Jpeg);
                return newStream.ToArray();
            }
            finally
            {
                if (newStream != null)
                {
                    newStream.Dispose();
                }
                if (newImage != null)
                {
                    newImage.Dispose();
                }
                if (image != null)
                {
                    image.Dispose();
                }
            }
        }

        public byte[] GetMacroImage()
        {
            return m_MdsFile.GetMacroData();
        }

        public byte[] GetLabelImage()
        {
            // The label from the data file takes precedence. label.jpg in the slide folder is used
            // only when the data file returns null.
            byte[] data = m_MdsFile.GetLabelData();
            if (data != null)
            {
                return data;
            }

            string path = Path.Combine(m_NameInfo.SlideDirName, "label.jpg");
            if (!File.Exists(path))
            {
                return null;
            }

            return File.ReadAllBytes(path);
        }

        #region 文件处理

        /*返回文件名，可按照创建时间排序*/
        private string[] GetSlideFileNames(string dirPath,bool orderByTime = false)
        {
            // Lists only the folder's top-level files, so the thumbnail subfolder and its copies
            // are left out. Returns null for a missing or empty folder.
            if (Directory.Exists(dirPath))
            {
                List<string> names = new List<string>();
                if (orderByTime)
                {
                    DirectoryInfo direInfo = new DirectoryInfo(dirPath);
                    // Oldest file first, by creation time.
                    FileInfo[] files = direInfo.GetFiles().OrderBy(p => p.CreationTime).ToArray();
                    if ((files == null) || (files.Length == 0))
                    {
                        return null;
                    }

                    foreach(var file in files)
                    {
                        names.Add(file.Name);
                    }
                }
                else
                {
                    // Without ordering, the names come in whatever order Directory.GetFiles
                    // returns.
                    string[] files = Directory.GetFiles(dirPath);

                    if ((files == null) || (files.Length == 0))
                    {
                        return null;
                    }

                    foreach (var file in files)
                    {
                        names.Add(Path.GetFileName(file));
                    }
                }


                return names.ToArray();
            }

            return null;
        }

        /// <summary>
        /// With isThumbnail, the reduced copy is tried first, then the original file. Returns null
        /// when neither exists.
        /// </summary>
        private string GetSlideFilePath(string dirPath,string fileName, bool isThumbnail = false)
        {
            string path;
            if (isThumbnail)
            {
                //优先寻找缩略图
                path = EnsureInsideDirectory(dirPath, Path.Combine(dirPath, m_CaseThumbnailName, fileName));
                if (File.Exists(path))
                {
                    return path;
                }
            }

            path = EnsureInsideDirectory(dirPath, Path.Combine(dirPath, fileName));
            if (File.Exists(path))
            {
                return path;
            }

            return null;
        }

        /// <summary>
        /// Resolves both paths to absolute form and throws ArgumentException unless the target lies
        /// under baseDir. An empty baseDir means the current directory.
        /// </summary>
        private static string EnsureInsideDirectory(string baseDir, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator keeps a sibling such as /data/case2/x from matching the base
            // /data/case.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(path);
            // The comparison ignores case.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The file name must refer to a file within its folder.", "path");
            }

            // The path is returned as given, not in its resolved absolute form.
            return path;
        }


        /// <summary>
        /// Writes data under a name that does not exist yet. For images over 100 KB it also writes
        /// a quality-20 JPEG copy under the same name in the thumbnail subfolder.
        /// </summary>
        private void AddSlideFile(string dirPath,string fileName, byte[] data, bool isIncreasing)
        {
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }


            string saveName;
            string fileNameFormat;
            string fullPath;

            if (isIncreasing)
            {
                // Braces are doubled so that String.Format keeps them in the name.
                fileName = fileName.Replace("{", "{{").Replace("}", "}}");
                // With isIncreasing the name must contain a dot after its first character.
                // Otherwise, for example "readme" or ".hidden", the method returns without writing
                // anything.
                int index = fileName.LastIndexOf(".");

                if (index > 0)
                {
                    // Example: "a.jpg" becomes the format "a_{0}.jpg", so the first name tried is
                    // "a_1.jpg".
                    fileNameFormat = fileName.Substring(0, index) + "_{0}" + fileName.Substring(index, fileName.Length - index);
                }
                else
                {
                    return;
                }


                saveName = String.Format(fileNameFormat, 1);
                fullPath = Path.Combine(dirPath, saveName);
            }
            else
            {
                // This branch passes the name as an argument, not as a format, so braces in it
                // need no escaping. Example: "a.jpg" is tried first, then "a(1).jpg", "a(2).jpg"
                // and so on.
                fileNameFormat = "{0}({1}){2}";
                saveName = fileName;
                fullPath = Path.Combine(dirPath, fileName);
            }

            EnsureInsideDirectory(dirPath, fullPath);
            if (File.Exists(fullPath))
            {
                int i = 1;
                var dirName = Path.GetDirectoryName(fullPath);

                if (isIncreasing)
                {
                    // "_1" is already taken at this point, so numbering continues from 2.
                    i = i + 1;
                    do
                    {
                        saveName = String.Format(fileNameFormat, i++);
                        fullPath = Path.Combine(dirName, saveName);
                    } while (File.Exists(fullPath));
                }
                else
                {
                    var saveNameWithoutExt = Path.GetFileNameWithoutExtension(fullPath);
                    var saveNameExt = Path.GetExtension(fullPath);

                    do
                    {
                        saveName = String.Format(fileNameFormat, saveNameWithoutExt, i++, saveNameExt);
                        fullPath = Path.Combine(dirName, saveName);
                    } while (File.Exists(fullPath));
                }
            }

            // The final name is checked again because the loop may have produced a new one.
            EnsureInsideDirectory(dirPath, fullPath);
            // The loops above leave a name that does not exist yet, so OpenOrCreate creates a new
            // file here.
            using (FileStream fs = File.Open(fullPath, FileMode.OpenOrCreate))
            {
                fs.Write(data, 0, data.Length);
                fs.Close();
                fs.Dispose();
            }

            // Integer division in kilobytes means the copy is made only from 103424 bytes upward.
            // The copy is always JPEG-encoded, even when the extension is .png or .gif.
            if (IsImage(fullPath) && ((data.Length / 1024) > 100))
            {
                string casesThumbnailPath = Path.Combine(dirPath, m_CaseThumbnailName);
                if (!Directory.Exists(casesThumbnailPath))
                {
                    Directory.CreateDirectory(casesThumbnailPath);
                }

                string thumbnailPath = EnsureInsideDirectory(dirPath, Path.Combine(casesThumbnailPath, saveName));
                Image img = Image.FromFile(fullPath);

                SaveJpeg(thumbnailPath, img, 20);
            }
        }

        /// <summary>
        /// quality must lie between 0 and 100. img is disposed after saving, so the caller must not
        /// use it afterwards.
        /// </summary>
        static void SaveJpeg(string path, Image img, int quality)
        {
            if (quality < 0 || quality > 100)
                throw new ArgumentOutOfRangeException("quality must be between 0 and 100.");

            // Encoder parameter for image quality
            EncoderParameter qualityParam =
                new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            // Jpeg image codec
            ImageCodecInfo jpegCodec = GetEncoderInfo("image/jpeg");

            EncoderParameters encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;
            img.Save(path, jpegCodec, encoderParams);
            img.Dispose();
        }

        /// <summary>
        /// Returns the first installed encoder whose MIME type matches exactly, or null when none
        /// does.
        /// </summary>
        static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        /// <summary>
        /// Only .jpg, .bmp, .gif and .png count, in any letter case. ".jpeg" does not.
        /// </summary>
        bool IsImage(string fileName)
        {
            string ext = Path.GetExtension(fileName).ToLower();
            switch (ext)
            {
                case ".jpg":
                case ".bmp":
                case ".gif":
                case ".png":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Missing files are skipped silently. For image names, the thumbnail copy is deleted as
        /// well.
        /// </summary>
        private void DeleteSlideFile(string dirPath, string fileName)
        {
            string fullPath = EnsureInsideDirectory(dirPath, Path.Combine(dirPath, fileName));

            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }

            if (IsImage(fullPath))
            {
                string casesThumbnailPath = EnsureInsideDirectory(dirPath, Path.Combine(dirPath, m_CaseThumbnailName, fileName));
                if (File.Exists(casesThumbnailPath))
                {
                    File.Delete(casesThumbnailPath);
                }
            }
        }
        #endregion

        #region 导片夹
        /// <summary>
        /// 获取病例附件列表
        /// </summary>
        /// <returns>病例附件名列表</returns>
        public string[] GetSlideAttachmentNames()
        {
            // Returns names in the case folder, not full paths, or null when it has none.
            return GetSlideFileNames(m_NameInfo.CaseDirName);
        }

        /// <summary>
        /// 获取病例附件的文件路径
        /// </summary>
        /// <param name="attachName">病例附件名</param>
        /// <param name="isThumbnail">是否获取缩略图</param>
        /// <returns>附件文件路径</returns>
        public string GetSlideAttachmentPath(string attachName, bool isThumbnail = false)
        {
            return GetSlideFilePath(m_NameInfo.CaseDirName, attachName, isThumbnail);
        }

        /// <summary>
        /// 添加病例附件
        /// </summary>
        /// <param name="attachName">添加的附件名称</param>
        /// <param name="data">附件数据</param>
        /// <param name="isIncreasing">同名文件是否按_序号递增命名,为false时按(序号)命名</param>
        public void AddSlideAttachment(string attachName, byte[] data, bool isIncreasing)
        {
            AddSlideFile(m_NameInfo.CaseDirName, attachName, data, isIncreasing);
        }

        /// <summary>
        /// 删除附件
        /// </summary>
        /// <param name="attachName">附件名称</param>
        public void DeleteSlideAttachment(string attachName)
        {
             DeleteSlideFile(m_NameInfo.CaseDirName,attachName);
        }
        #endregion

        #region 文档附图
        /// <summary>
        /// 获取文档附图列表
        /// </summary>
        /// <returns>文档附图列表</returns>
        public string[] GetSlideCaptureNames()
        {
            // Capture names are returned oldest first.
            return GetSlideFileNames(m_NameInfo.CaptureDirName, true);
        }

        /// <summary>
        /// 获取文档附图的路径
        /// </summary>
        /// <param name="captureName">附图名称</param>
        /// <param name="isThumbnail">是否获取缩略图</param>
        /// <returns>附图文件路径</returns>
        public string GetSlideCapturePath(string captureName, bool isThumbnail = false)
        {
            return GetSlideFilePath(m_NameInfo.CaptureDirName, captureName, isThumbnail);
        }


        /// <summary>
        /// 添加文档附图
        /// </summary>
        /// <param name="captureName">添加的附图名称</param>
        /// <param name="data">附图数据</param>
        /// <param name="isIncreasing">同名文件是否按_序号递增命名,为false时按(序号)命名</param>
        public void AddSlideCapture(string captureName, byte[] data, bool isIncreasing)
        {
            AddSlideFile(m_NameInfo.CaptureDirName, captureName, data, isIncreasing);
        }

        /// <summary>
        /// 删除附图
        /// </summary>
        /// <param name="captureName">附图名称</param>
        public void DeleteSlideCapture(string captureName)
        {
            DeleteSlideFile(m_NameInfo.CaptureDirName, captureName);
        }
        #endregion

        #region 媒体笔记
        /// <summary>
        /// 更新媒体笔记
        /// </summary>
        /// <param name="note">媒体笔记</param>
        public void UpdateNote(string note)
        {
            // Replaces the whole note file, creating it when absent.
            File.WriteAllText(m_NameInfo.NoteName, note);
        }

        /// <summary>
        /// 获取媒体笔记
        /// </summary>
        /// <returns>媒体笔记</returns>
        public string GetNote()
        {
            if (File.Exists(m_NameInfo.NoteName))
                return File.ReadAllText(m_NameInfo.NoteName);
            return String.Empty;
        } 
        #endregion

        #region 条码元数据
        /// <summary>
        /// 获取条码元数据
        /// </summary>
        /// <param name="keys">键列表</param>
        /// <param name="values">值列表</param>
        public void GetBarcodeMetadatas(out string[] keys, out string[] values)
        {
            // Entries are separated by '#', and each key is separated from its value by '@'. The
            // markers ">>#<<" and ">>@<<" stand for a literal '#' or '@' inside a key or value.
            // They are swapped for ">>?<<" and ">>*<<" before splitting, then restored afterwards.
            char splitSeparator = '#';
            string escapeCrosshatch = @"#";
            string escapeAt = @"@";
            string innerCrosshatch = @">>#<<";
            string innerEscapeCrosshatch = @">>?<<";
            string innerAt = ">>@<<";
            string innerEscapeAt = ">>*<<";

            string encodedStr = BarcodeMetadata;
            // Both outputs are null when the metadata is empty or has no '@' at all. Otherwise
            // both are arrays, possibly empty.
            if (string.IsNullOrEmpty(encodedStr)
                || encodedStr.Contains(escapeAt) == false)
            {
                keys = null;
                values = null;
                return;
            }

            // Example: "name@A>>#<<1#age@30" splits into "name@A>>?<<1" and "age@30". The first
            // entry becomes the key "name" with the value "A#1".
            encodedStr = encodedStr.Replace(innerCrosshatch, innerEscapeCrosshatch).Replace(innerAt, innerEscapeAt);
            string[] elements = encodedStr.Split(splitSeparator);
            IList<string> keyList = new List<string>();
            IList<string> valueList = new List<string>();
            foreach (var element in elements)
            {
                string md = element;
                if (!string.IsNullOrEmpty(md) && md.IndexOf('@') >= 0)
                {
                    md = md.Replace(innerEscapeCrosshatch, escapeCrosshatch);
                    string[] s = md.Split('@');
                    // Entries without a value part are skipped. Text after a second '@' is
                    // dropped.
                    if (s.Length > 1)
                    {
                        keyList.Add(s[0].Replace(innerEscapeAt, escapeAt));
                        valueList.Add(s[1].Replace(innerEscapeAt, escapeAt));
                    }
                }
            }

            keys = keyList.ToArray();
            values = valueList.ToArray();
        }
        #endregion

        /// <summary>
        /// Writes the new value to the INI. The Guid property keeps the value read at construction.
        /// </summary>
        public void UpdateGuid(string guid)
        {
            m_SlideIni.UpdateGuid(guid);
        }
        #endregion

        #region IDisposable Implementations
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The m_disposed flag makes repeated calls release the data file only once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.m_disposed)
            {
                if (m_MdsFile != null)
                {
                    m_MdsFile.Dispose();
                }

                m_disposed = true;

            }

        }
        #endregion

        #region Struct 
        /// <summary>
        /// Inclusive tile row and column bounds in the capture layer, produced by GetCaptureRange.
        /// </summary>
        private struct CaptureRange
        {
            public int StartRow { get; set; }
            public int EndRow { get; set; }
            public int StartCol { get; set; }
            public int EndCol { get; set; }
        }
        #endregion

        private bool m_disposed;
        /// <summary>
        /// Shared by tile reads and by the voice, annotation-document and image-adjustment writes.
        /// </summary>
        private object m_LockObj = new object();

        /// <summary>
        /// Starting point for the numeric creation time, in UTC.
        /// </summary>
        private static DateTime m_baseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
