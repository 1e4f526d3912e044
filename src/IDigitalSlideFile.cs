/*
 * Declares the contract for an opened digital slide: read-only header properties, tile reads
 * addressed by layer, row and column, with tier variants and an asynchronous Begin/End pair,
 * region captures at a given scale, and calls that read or replace ROIs, annotations, voice files,
 * attachments, captures, notes and the GUID. Implementations such as SubImage depend on it only
 * through calls like GetROI.
 */
using System;
using System.Drawing;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// A digital slide opened with its metadata: properties, tiles, images, ROIs, annotations,
    /// attachments and notes.
    /// </summary>
    public interface IDigitalSlideFile
    {
        #region properties

        string Guid { get; }
        string SlideName { get; }
        string SlideFullName { get; }
        string MdsFileName { get; }
        string ScanMachine { get; }
        string Barcode { get; }
        string BarcodeMetadata { get; }
        int LayerCount { get; }
        int Width { get; }
        int Height { get; }
        int TileWidth { get; }
        int TileHeight { get; }
        TileFormat TileFormat { get; }
        EncryptType EncryptType { get; }
        long FileSize { get; }
        double ScanObjective { get; }
        double Scale { get; }
        RectangleF ScanRegion { get; }
        int BackgroundColor { get; }
        DateTime CreateTime { get; }
        bool IsROI { get; }
        /// <summary>
        /// SlideType is a flags enum, so one value can hold both ThreeD and ROI.
        /// </summary>
        SlideType SlideType { get; }
        LayerInfo[] Layers { get; }
        int TierCount { get; }
        double TierSpacing { get; }
        ROI[] ROIs { get; }
        Annotation[] Annotations { get; }

        #endregion

        #region methods

        bool Decrypt(string password);
        bool Encrypt(string oldPassword, EncryptType newEncryptType, string newPassword);
        int GetEncryptLibraryID();
        ISubImage OpenSubImage(int imageId);
        LayerInfo GetLayer(int layerIndex);
        byte[] GetCellData(int layerIndex, int row, int col);
        byte[] CropTile(int layerIndex, int row, int col, byte[] buffer);
        /// <summary>
        /// The Jpeg2kToJpeg reads take the same indices as GetCellData and GetTierCellData, with
        /// tierIndex first in the tier forms.
        /// </summary>
        byte[] GetJpeg2kToJpegCellData(int layerIndex, int row, int col);
        byte[] GetTierCellData(int tierIndex, int layerIndex, int row, int col);
        byte[] GetJpeg2kToJpegTierCellData(int tierIndex, int layerIndex, int row, int col);
        /// <summary>
        /// BeginGetCellData and EndGetCellData follow the IAsyncResult pattern: the result returned
        /// by Begin is passed to End, which gives the tile's bytes.
        /// </summary>
        IAsyncResult BeginGetCellData(int layerIndex, int row, int col, AsyncCallback callback, Object asyncState);
        byte[] EndGetCellData(IAsyncResult asyncResult);
        byte[] GetThumbnail();
        Image CreateThumbnailImage(int maxWidth, int maxHeight);
        Image Capture(double scale, int x, int y, int width, int height);
        /// <summary>
        /// This overload adds a tierIndex to pick the tier that the region is captured from.
        /// </summary>
        Image Capture(double scale, int x, int y, int width, int height, int tierIndex);
        ROI GetROI(int linkId);
        void UpdateROIs(ROI[] roiArray);
        void UpdateAnnotations(Annotation[] annotationList);
        void UpdateVoiceFile(string path, byte[] data);
        byte[] ReadVoiceFile(string path);
        string ReadAnnotationDocument();
        void UpdateAnnotationDocument(string docText);
        string ReadImageAdjustmentDocument();
        void UpdateImageAdjustmentDocument(string docContent);
        /// <summary>
        /// Callers that omit the arguments pass Orientation.Original and -1 for both bounds.
        /// </summary>
        byte[] GetProfileImage(Orientation orientation = Orientation.Original, int maxWidth = -1, int maxHeight = -1);
        byte[] GetMacroImage();
        byte[] GetLabelImage();
        string[] GetSlideAttachmentNames();
        string GetSlideAttachmentPath(string attachName, bool isThumbnail = false);
        void AddSlideAttachment(string attachName, byte[] data, bool isIncreasing);
        void DeleteSlideAttachment(string attachName);
        string[] GetSlideCaptureNames();
        string GetSlideCapturePath(string captureName, bool isThumbnail = false);
        void AddSlideCapture(string captureName, byte[] data, bool isIncreasing);
        void DeleteSlideCapture(string captureName);
        void UpdateNote(string note);
        string GetNote();
        /// <summary>
        /// The keys and the values come back as two separate arrays through out parameters.
        /// </summary>
        void GetBarcodeMetadatas(out string[] keys, out string[] values);
        void UpdateGuid(string guid);

        #endregion
    }
}
