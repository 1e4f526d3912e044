/*
 * Exercises DigitalSlideFile against a folder slide that SlideMaker builds fresh for each test in
 * its own temporary folder, which Dispose deletes again. Each test opens the slide and checks what
 * it reads from the tiled TIFF data file and from info.ini. Many tests reopen the slide to prove
 * that a change reached the disk and was not just held in memory. Colors are compared with
 * SlideMaker.Near, allowing for JPEG losses, and image results are checked by decoding the
 * returned bytes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace Syvator.DigitalSlide.Tests
{
    /// <summary>
    /// A slide opened with DigitalSlideFile, on a folder slide that SlideMaker writes.
    /// </summary>
    public class DigitalSlideFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own
        /// SlideMaker and temporary folder and sees no other test's writes.
        /// </summary>
        private SlideMaker m_Maker = new SlideMaker();
        private string m_Dir;

        public DigitalSlideFileTests()
        {
            // The default slide "s1" gets an empty info.ini, so every property must first come
            // from the data file.
            m_Dir = m_Maker.MakeFolderSlide();
        }

        public void Dispose()
        {
            m_Maker.Dispose();
        }

        /// <summary>
        /// Read fresh on each access, so an assertion sees what the slide has written to disk by
        /// then.
        /// </summary>
        private string InfoIni
        {
            get { return File.ReadAllText(Path.Combine(m_Dir, "info.ini")); }
        }

        /// <summary>
        /// Decodes the whole image to read one pixel; the bitmap is disposed before returning,
        /// which is fine because Color is a value type.
        /// </summary>
        private static Color PixelOf(byte[] image, int x, int y)
        {
            using (Bitmap bitmap = SlideMaker.Decode(image))
            {
                return bitmap.GetPixel(x, y);
            }
        }

        private static Size SizeOf(byte[] image)
        {
            using (Bitmap bitmap = SlideMaker.Decode(image))
            {
                return bitmap.Size;
            }
        }

        /// <summary>
        /// Turns a test bitmap into file bytes of the given format, to be written as a stored
        /// thumbnail, profile image or attachment.
        /// </summary>
        private static byte[] Encode(Image image, ImageFormat format)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, format);
                return stream.ToArray();
            }
        }

        [Fact]
        public void Properties_ComeFromDataFileAndAreWrittenBack()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                // The expected values trace to the TIFF: 300 x 200 with 128-pixel tiles, two
                // layers and two tiers, and AppMag 20, MPP 0.5, TierSpacing 1.5, BackgroundColor
                // F0F0F0 and Barcode B1 from the description of the first directory.
                Assert.Equal(new object[] { 300, 200, 128, 128, 2, 2, 20.0, 0.5, 1.5, 0xF0F0F0, "B1" },
                    new object[] { slide.Width, slide.Height, slide.TileWidth, slide.TileHeight, slide.LayerCount, slide.TierCount,
                        slide.ScanObjective, slide.Scale, slide.TierSpacing, slide.BackgroundColor, slide.Barcode });
                Assert.Equal(SlideType.ThreeD, slide.SlideType);
                Assert.False(slide.IsROI);
                // FileSize is the length of the data file alone, not of the whole folder.
                Assert.Equal(new FileInfo(slide.MdsFileName).Length, slide.FileSize);
                Assert.Equal(m_Dir, slide.SlideFullName);
            }

            // By the time the slide is closed, the values read from the data file have been
            // written into the previously empty info.ini.
            Assert.Contains("mifwidth=300", InfoIni);
            Assert.Contains("tierCount=2", InfoIni);
            Assert.Contains("Barcode=B1", InfoIni);
        }

        [Fact]
        public void Properties_InfoIniFirstUnlessUnreliable()
        {
            // These info.ini values disagree with the data file and are used as they stand;
            // createTime counts seconds since the Unix epoch, so 86400 is exactly one day.
            string dir = m_Maker.MakeFolderSlide("s2", true, "[info]", "mifwidth=1000", "mifheight=800", "scanlens=10",
                "scale=0.25", "tierCount=3", "createTime=86400");
            // A link0 folder in the slide adds the ROI flag to SlideType, as asserted below.
            Directory.CreateDirectory(Path.Combine(dir, "link0"));
            using (DigitalSlideFile slide = new DigitalSlideFile(dir, false))
            {
                // LayerCount is 0 here, as this info.ini gives no layer count.
                Assert.Equal(new object[] { 1000, 800, 0, 10.0, 0.25 },
                    new object[] { slide.Width, slide.Height, slide.LayerCount, slide.ScanObjective, slide.Scale });
                Assert.Equal(SlideType.ThreeD | SlideType.ROI, slide.SlideType);
                // 86400 seconds after the epoch, in UTC, compared after conversion to local time.
                Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), slide.CreateTime);
            }

            // A width of 5 is treated as unreliable, so the reopened slide takes its sizes from
            // the data file; createTimeText is read as local time with no zone.
            File.WriteAllLines(Path.Combine(dir, "info.ini"), new[] { "[info]", "mifwidth=5", "mifheight=800", "createTimeText=2020-05-06 07:08:09" });
            using (DigitalSlideFile slide = new DigitalSlideFile(dir, false))
            {
                Assert.Equal(300, slide.Width);
                Assert.Equal(2, slide.LayerCount);
                Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), slide.CreateTime);
            }
            // The corrected width is written back over the unreliable one.
            Assert.Contains("mifwidth=300", File.ReadAllText(Path.Combine(dir, "info.ini")));
        }

        [Fact]
        public void Tiles_AreReadAndEdgeTilesCropped()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                // Layer 1 is half the size of layer 0, so its Scale is 0.5.
                Assert.Equal(new[] { 1.0, 0.5 }, slide.Layers.Select(l => l.Scale));
                LayerInfo layer = slide.GetLayer(1);
                // Layer 1 is 150 x 100: one row of 128-pixel tiles and two columns, because 150
                // needs two.
                Assert.Equal(new[] { 1, 1, 2 }, new[] { layer.Index, layer.Rows, layer.Cols });
                // With two layers, index 2 is past the end.
                Assert.Throws<ArgumentOutOfRangeException>(() => slide.GetLayer(2));

                byte[] inner = slide.GetCellData(0, 0, 0);
                Assert.Equal(new Size(128, 128), SizeOf(inner));
                Assert.True(SlideMaker.Near(SlideMaker.Colors[0, 0], PixelOf(inner, 5, 5)));
                // An inner tile is already full size, so CropTile returns the very same array
                // instead of re-encoding it.
                Assert.Same(inner, slide.CropTile(0, 0, 0, inner));
                // The tile at row 1, column 2 of the 300 x 200 layer starts at x 256 and y 128, so
                // only 300 - 256 = 44 by 200 - 128 = 72 pixels are image.
                Assert.Equal(new Size(44, 72), SizeOf(slide.CropTile(0, 1, 2, slide.GetCellData(0, 1, 2))));
                // Column 0 of the last row is cut only in height: 128 x 72.
                Assert.Equal(new Size(128, 72), SizeOf(slide.CropTile(0, 1, 0, slide.GetCellData(0, 1, 0))));

                // Colors[layer, tier] shows which layer and tier a call read: here layer 1, tier
                // 1.
                Assert.True(SlideMaker.Near(SlideMaker.Colors[1, 1], PixelOf(slide.GetTierCellData(1, 1, 0, 0), 5, 5)));
                // The expected color is that of layer 0, tier 1, so with arguments 1 and 0 the
                // first one picks the tier.
                Assert.True(SlideMaker.Near(SlideMaker.Colors[0, 1], PixelOf(slide.GetJpeg2kToJpegTierCellData(1, 0, 0, 0), 5, 5)));
                // Without a tier argument, layer 1 is read at tier 0, row 0, column 1.
                Assert.True(SlideMaker.Near(SlideMaker.Colors[1, 0], PixelOf(slide.GetJpeg2kToJpegCellData(1, 0, 1), 5, 5)));
                // The asynchronous pair must return the same bytes as the direct read.
                Assert.Equal(inner, slide.EndGetCellData(slide.BeginGetCellData(0, 0, 0, null, null)));
            }
        }

        [Fact]
        public void Thumbnail_RenderedFromMiddleTierAndSaved()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                // No thumbnail file exists yet, so one is rendered.
                byte[] thumbnail = slide.GetThumbnail();

                // Scaled to a width of 200: 200 x 200 / 300 = 133.3, truncated to 133.
                Assert.Equal(new Size(200, 133), SizeOf(thumbnail));
                // A pixel near the bottom right has the color of layer 0, tier 1, the middle of
                // two tiers.
                Assert.True(SlideMaker.Near(SlideMaker.Colors[0, 1], PixelOf(thumbnail, 190, 120)));
                // The rendered thumbnail is saved as 1.jpg, byte for byte.
                Assert.Equal(thumbnail, File.ReadAllBytes(Path.Combine(m_Dir, "1.jpg")));
                using (Image small = slide.CreateThumbnailImage(100, 0))
                {
                    // A height of 0 lets the width decide it: 100 x 200 / 300 = 66.7, truncated to
                    // 66.
                    Assert.Equal(new Size(100, 66), small.Size);
                }
                // A negative size is rejected.
                Assert.Throws<ArgumentOutOfRangeException>(() => slide.CreateThumbnailImage(0, -1));
            }
        }

        [Fact]
        public void Thumbnail_StoredFileFirst()
        {
            using (Bitmap bitmap = new Bitmap(20, 10))
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                // A stored 1.bmp is used instead of rendering, and comes back at its own 20 x 10
                // size.
                File.WriteAllBytes(Path.Combine(m_Dir, "1.bmp"), Encode(bitmap, ImageFormat.Bmp));
                Assert.Equal(new Size(20, 10), SizeOf(slide.GetThumbnail()));
                // Serving the bmp still leaves a 1.jpg in the folder.
                Assert.True(File.Exists(Path.Combine(m_Dir, "1.jpg")));

                // An existing 1.jpg is returned as raw bytes without decoding, which is why plain
                // text comes back unchanged.
                File.WriteAllText(Path.Combine(m_Dir, "1.jpg"), "stored");
                Assert.Equal("stored", System.Text.Encoding.ASCII.GetString(slide.GetThumbnail()));
            }
        }

        [Fact]
        public void Capture_PicksLayerAndLeavesUncoveredAreaWhiteSmoke()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                // At scale 1 the 80 x 60 box starts at x 250, so only its first 50 columns lie
                // inside the 300-wide slide.
                using (Bitmap image = (Bitmap)slide.Capture(1, 250, 100, 80, 60))
                {
                    Assert.Equal(new Size(80, 60), image.Size);
                    Assert.True(SlideMaker.Near(SlideMaker.Colors[0, 0], image.GetPixel(40, 10)));
                    // Column 60 maps to x 310, beyond the slide, so it keeps WhiteSmoke rather
                    // than the slide's background color.
                    Assert.Equal(Color.WhiteSmoke.ToArgb(), image.GetPixel(60, 10).ToArgb());
                }
                // Scale 0.25 is served from layer 1, whose scale is 0.5.
                using (Bitmap image = (Bitmap)slide.Capture(0.25, 0, 0, 30, 20))
                {
                    Assert.True(SlideMaker.Near(SlideMaker.Colors[1, 0], image.GetPixel(10, 10)));
                }
                // The extra argument 1 selects tier 1; the expected color is that of layer 0, tier
                // 1.
                using (Bitmap image = (Bitmap)slide.Capture(0.5, 0, 0, 30, 20, 1))
                {
                    Assert.True(SlideMaker.Near(SlideMaker.Colors[0, 1], image.GetPixel(10, 10)));
                }
            }
        }

        [Fact]
        public void Encrypt_LocksSlideUntilDecrypt()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                // 0 before any encryption.
                Assert.Equal(0, slide.GetEncryptLibraryID());
                // The first argument is the current password, null while the slide is not
                // encrypted.
                Assert.True(slide.Encrypt(null, EncryptType.Password, "secret"));
                // Tile reads are refused while the slide is locked.
                Assert.Throws<UnauthorizedAccessException>(() => slide.GetCellData(0, 0, 0));
                Assert.False(slide.Decrypt("wrong"));
                // Changing the encryption with a wrong current password fails and leaves the slide
                // locked.
                Assert.False(slide.Encrypt("wrong", EncryptType.None, null));
                // Decrypt unlocks only this open instance; the reopened slide below is locked
                // again.
                Assert.True(slide.Decrypt("secret"));
                Assert.NotNull(slide.GetCellData(0, 0, 0));
            }

            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                // The encryption type survives reopening, and the label is locked just like the
                // tiles.
                Assert.Equal(EncryptType.Password, slide.EncryptType);
                Assert.Throws<UnauthorizedAccessException>(() => slide.GetLabelImage());
                // Encrypting to None with the right password removes the protection.
                Assert.True(slide.Encrypt("secret", EncryptType.None, null));
                Assert.NotNull(slide.GetLabelImage());
            }
        }

        [Fact]
        public void ROIs_UpdatedInInfoIniAndOpenedAsSubImages()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                // ROIs are stored as info.ini sections named by LinkId; ID 1 ties the second ROI
                // to sub-image 1.
                slide.UpdateROIs(new[] { new ROI { LinkId = "link0", X1 = 1 }, new ROI { LinkId = "link1", ID = 1, X1 = 2 } });
            }

            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                Assert.Equal(new[] { 1, 2 }, slide.ROIs.Select(r => r.X1));
                // OpenSubImage finds the ROI by its ID; an ID with no ROI gives a sub-image whose
                // ROI is null.
                Assert.Equal(2, slide.OpenSubImage(1).ROI.X1);
                Assert.Null(slide.OpenSubImage(7).ROI);
                // Updating with fewer ROIs replaces the list, so the link1 section must vanish
                // from info.ini.
                slide.UpdateROIs(new[] { new ROI { LinkId = "link0", X1 = 3 } });
            }

            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                Assert.Equal(3, slide.ROIs.Single().X1);
                Assert.DoesNotContain("[link1]", InfoIni);
                // null clears every ROI.
                slide.UpdateROIs(null);
                Assert.Empty(slide.ROIs);
            }
        }

        [Fact]
        public void Annotations_RoundTripThroughNotes()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                Assert.Empty(slide.Annotations);
                // A missing annotation document reads as an empty string, not null.
                Assert.Equal(string.Empty, slide.ReadAnnotationDocument());
                slide.UpdateAnnotations(new[] { new Annotation { Text = "cell", Points = new[] { new PointF(10, 20), new PointF(30, 40) } } });
                // The document stores X as 5 for a point at X 10, half the slide pixels; reopening
                // below gives 10 and 20 back.
                Assert.Contains("X=\"5\"", slide.ReadAnnotationDocument());
            }

            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                Annotation annotation = slide.Annotations.Single();
                Assert.Equal("cell", annotation.Text);
                Assert.Equal(new[] { new PointF(10, 20), new PointF(30, 40) }, annotation.Points);

                // Edits to the raw document show up at once in Annotations, without reopening.
                slide.UpdateAnnotationDocument(slide.ReadAnnotationDocument().Replace("cell", "nucleus"));
                Assert.Equal("nucleus", slide.Annotations.Single().Text);
                // Text that is not a valid document is rejected with an exception.
                Assert.ThrowsAny<Exception>(() => slide.UpdateAnnotationDocument("not a document"));
            }
        }

        [Fact]
        public void Documents_VoiceNoteAndImageAdjustment()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                // A missing voice file reads as null.
                Assert.Null(slide.ReadVoiceFile("v.wav"));
                slide.UpdateVoiceFile("v.wav", new byte[] { 1, 2 });
                Assert.Equal(new byte[] { 1, 2 }, slide.ReadVoiceFile("v.wav"));
                // Names that climb out of the slide folder are refused for writing and reading
                // alike; the second path goes down into s1 and back up, ending at x.wav beside the
                // slide folder.
                Assert.Throws<ArgumentException>(() => slide.UpdateVoiceFile(Path.Combine("..", "v.wav"), new byte[] { 1 }));
                Assert.Throws<ArgumentException>(() => slide.ReadVoiceFile(Path.Combine("..", "s1", "..", "x.wav")));

                // As with annotations, a missing adjustment document or note reads as an empty
                // string.
                Assert.Equal(string.Empty, slide.ReadImageAdjustmentDocument());
                slide.UpdateImageAdjustmentDocument("<adjust/>");
                Assert.Equal("<adjust/>", slide.ReadImageAdjustmentDocument());

                Assert.Equal(string.Empty, slide.GetNote());
                slide.UpdateNote("note");
                Assert.Equal("note", slide.GetNote());
            }
        }

        [Fact]
        public void ProfileImage_RotatedAndScaled()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            using (Bitmap bitmap = new Bitmap(60, 40))
            {
                // Without slide.jpg there is no profile image.
                Assert.Null(slide.GetProfileImage());
                byte[] jpeg = Encode(bitmap, ImageFormat.Jpeg);
                File.WriteAllBytes(Path.Combine(m_Dir, "slide.jpg"), jpeg);

                // The original bytes come back when no change is asked for, and also when the 60 x
                // 40 image already fits within 100 x 100.
                Assert.Equal(jpeg, slide.GetProfileImage());
                Assert.Equal(jpeg, slide.GetProfileImage(Orientation.Horizontal, 100, 100));
                // Vertical turns the image a quarter turn, so 60 x 40 becomes 40 x 60.
                Assert.Equal(new Size(40, 60), SizeOf(slide.GetProfileImage(Orientation.Vertical)));
                // A width of 30 keeps the 3:2 aspect ratio: 30 x 20.
                Assert.Equal(new Size(30, 20), SizeOf(slide.GetProfileImage(Orientation.Original, 30)));
                // A trace that fits: a height of 10 scales 60 x 40 to 15 x 10 before the turn,
                // giving 10 x 15.
                Assert.Equal(new Size(10, 15), SizeOf(slide.GetProfileImage(Orientation.Vertical, -1, 10)));
            }
        }

        [Fact]
        public void LabelAndMacro_FromDataFileOrLabelJpg()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                // The label comes from the 40 x 30 label directory of the TIFF; the data file has
                // no macro image.
                Assert.Equal(new Size(40, 30), SizeOf(slide.GetLabelImage()));
                Assert.Null(slide.GetMacroImage());
            }

            string dir = m_Maker.MakeFolderSlide("s2", false);
            using (DigitalSlideFile slide = new DigitalSlideFile(dir))
            {
                // With neither a label directory nor label.jpg there is no label.
                Assert.Null(slide.GetLabelImage());
                File.WriteAllText(Path.Combine(dir, "label.jpg"), "label");
                // label.jpg is returned as raw bytes: the five bytes of "label", not decoded.
                Assert.Equal(5, slide.GetLabelImage().Length);
            }
        }

        [Fact]
        public void Attachments_NumberedWithThumbnailCopies()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            using (Bitmap bitmap = new Bitmap(200, 200))
            {
                // Before any attachment exists the result is null, not an empty array.
                Assert.Null(slide.GetSlideAttachmentNames());
                // The flag decides the naming: false keeps a.txt and names the second copy
                // a(1).txt, while true numbers every copy, b_1.txt then b_2.txt, leaving no plain
                // b.txt.
                slide.AddSlideAttachment("a.txt", new byte[] { 1 }, false);
                slide.AddSlideAttachment("a.txt", new byte[] { 2 }, false);
                slide.AddSlideAttachment("b.txt", new byte[] { 3 }, true);
                slide.AddSlideAttachment("b.txt", new byte[] { 4 }, true);
                // A 200 x 200 image gets a thumbnail copy under case/thumbnail.
                slide.AddSlideAttachment("big.bmp", Encode(bitmap, ImageFormat.Bmp), false);
                Assert.Equal(new[] { "a(1).txt", "a.txt", "b_1.txt", "b_2.txt", "big.bmp" }, slide.GetSlideAttachmentNames().OrderBy(n => n));

                string thumbnail = Path.Combine(m_Dir, "case", "thumbnail", "big.bmp");
                // Asking for the thumbnail gives the copy for an image, and the file itself in
                // case where no copy exists, as for a(1).txt.
                Assert.Equal(thumbnail, slide.GetSlideAttachmentPath("big.bmp", true));
                Assert.Equal(Path.Combine(m_Dir, "case", "a(1).txt"), slide.GetSlideAttachmentPath("a(1).txt", true));
                // An unknown name gives null.
                Assert.Null(slide.GetSlideAttachmentPath("none.txt"));

                // Deleting the attachment removes its thumbnail copy as well.
                slide.DeleteSlideAttachment("big.bmp");
                Assert.False(File.Exists(thumbnail));
                Assert.Null(slide.GetSlideAttachmentPath("big.bmp"));
                // Paths that leave the case folder are refused, both for adding and for deleting.
                Assert.Throws<ArgumentException>(() => slide.AddSlideAttachment(Path.Combine("..", "x.txt"), new byte[] { 1 }, false));
                Assert.Throws<ArgumentException>(() => slide.DeleteSlideAttachment(Path.Combine("..", "info.ini")));
            }
        }

        [Fact]
        public void Captures_ListedOldestFirst()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                slide.AddSlideCapture("b.jpg", new byte[] { 1 }, false);
                slide.AddSlideCapture("a.jpg", new byte[] { 2 }, false);
                foreach (string name in new[] { "b.jpg", "a.jpg" })
                {
                    // CreationTime is the write time on Mono.
                    DateTime time = name == "b.jpg" ? new DateTime(2020, 1, 1) : new DateTime(2021, 1, 1);
                    // Both times are set; b.jpg is older but sorts after a.jpg by name, so the
                    // order asserted below can only come from the times.
                    File.SetCreationTime(slide.GetSlideCapturePath(name), time);
                    File.SetLastWriteTime(slide.GetSlideCapturePath(name), time);
                }

                Assert.Equal(new[] { "b.jpg", "a.jpg" }, slide.GetSlideCaptureNames());
                // A deleted capture drops out of the list.
                slide.DeleteSlideCapture("b.jpg");
                Assert.Equal(new[] { "a.jpg" }, slide.GetSlideCaptureNames());
            }
        }

        [Fact]
        public void BarcodeMetadatas_SplitWithEscapes()
        {
            // '#' separates pairs and '@' separates key from value, while >>#<< and >>@<< stand
            // for a literal # and @; "junk" has no @ and is dropped.
            string dir = m_Maker.MakeFolderSlide("s2", true, "[info]", "BarcodeMetadata=k>>#<<1@v>>@<<x#k2@w#junk");
            using (DigitalSlideFile slide = new DigitalSlideFile(dir))
            {
                string[] keys, values;
                slide.GetBarcodeMetadatas(out keys, out values);
                Assert.Equal(new[] { "k#1", "k2" }, keys);
                Assert.Equal(new[] { "v@x", "w" }, values);
            }

            // The info.ini value is used over the data file's k@v, and a value without any @
            // yields no pairs, so both arrays are null.
            File.WriteAllLines(Path.Combine(dir, "info.ini"), new[] { "[info]", "BarcodeMetadata=plain" });
            using (DigitalSlideFile slide = new DigitalSlideFile(dir))
            {
                string[] keys, values;
                slide.GetBarcodeMetadatas(out keys, out values);
                Assert.Null(keys);
                Assert.Null(values);
            }
        }

        [Fact]
        public void UpdateGuid_KeptInInfoIni()
        {
            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                // The new guid is written to info.ini, so the reopened slide reads it back.
                slide.UpdateGuid("new-guid");
            }

            using (DigitalSlideFile slide = new DigitalSlideFile(m_Dir))
            {
                Assert.Equal("new-guid", slide.Guid);
            }
        }

        [Fact]
        public void Dispose_ClosesDataFileOnce()
        {
            DigitalSlideFile slide = new DigitalSlideFile(m_Dir);
            // An open slide holds the data file, so an exclusive open fails.
            Assert.Throws<IOException>(() => new FileStream(slide.MdsFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose());

            slide.Dispose();
            // A second Dispose must not throw.
            slide.Dispose();

            // Once the slide is disposed, the file can be opened exclusively again.
            new FileStream(slide.MdsFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }
    }
}
