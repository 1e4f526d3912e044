using System;
using System.Drawing;
using System.IO;
using BitMiracle.LibTiff.Classic;

namespace Syvator.DigitalSlide.Tests
{
    /// <summary>
    /// Makes slides in a temporary folder: a data file that is a tiled TIFF with two layers
    /// (300 x 200 and 150 x 100, 128-pixel tiles), two tiers each, and a label directory.
    /// Each layer and tier is one plain color, given by Colors[layer, tier].
    /// </summary>
    public sealed class SlideMaker : IDisposable
    {
        public static readonly Color[,] Colors =
        {
            { Color.FromArgb(200, 40, 40), Color.FromArgb(40, 200, 40) },
            { Color.FromArgb(40, 40, 200), Color.FromArgb(200, 200, 40) }
        };

        public const string Description = "Test slide|AppMag = 20|MPP = 0.5|Barcode = B1|BarcodeMetadata = k@v|TierSpacing = 1.5|BackgroundColor = F0F0F0";

        public string Root { get; private set; }

        public SlideMaker()
        {
            Root = Path.Combine(Path.GetTempPath(), "slide-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        /// <summary>
        /// Makes a folder slide, "name/name.mds" with an info.ini of these lines.
        /// </summary>
        public string MakeFolderSlide(string name = "s1", bool withLabel = true, params string[] infoLines)
        {
            string dir = Path.Combine(Root, name);
            Directory.CreateDirectory(dir);
            WriteTiff(Path.Combine(dir, name + ".mds"), withLabel);
            File.WriteAllLines(Path.Combine(dir, "info.ini"), infoLines);
            return dir;
        }

        public void WriteTiff(string path, bool withLabel)
        {
            using (Tiff tiff = Tiff.Open(path, "w"))
            {
                for (int layer = 0; layer < 2; layer++)
                {
                    for (int tier = 0; tier < 2; tier++)
                    {
                        int width = 300 >> layer, height = 200 >> layer;
                        SetFields(tiff, width, height, layer == 0 && tier == 0 ? Description : null);
                        tiff.SetField(TiffTag.TILEWIDTH, 128);
                        tiff.SetField(TiffTag.TILELENGTH, 128);
                        byte[] tile = Fill(128 * 128, Colors[layer, tier]);
                        for (int y = 0; y < height; y += 128)
                        {
                            for (int x = 0; x < width; x += 128)
                            {
                                tiff.WriteTile(tile, x, y, 0, 0);
                            }
                        }
                        tiff.WriteDirectory();
                    }
                }

                if (withLabel)
                {
                    SetFields(tiff, 40, 30, "label 40x30");
                    tiff.SetField(TiffTag.ROWSPERSTRIP, 30);
                    tiff.WriteEncodedStrip(0, Fill(40 * 30, Color.White), 40 * 30 * 3);
                    tiff.WriteDirectory();
                }
            }
        }

        private static void SetFields(Tiff tiff, int width, int height, string description)
        {
            tiff.SetField(TiffTag.IMAGEWIDTH, width);
            tiff.SetField(TiffTag.IMAGELENGTH, height);
            tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
            tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
            tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
            tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            if (description != null)
            {
                tiff.SetField(TiffTag.IMAGEDESCRIPTION, description);
            }
        }

        private static byte[] Fill(int pixels, Color color)
        {
            byte[] data = new byte[pixels * 3];
            for (int i = 0; i < data.Length; i += 3)
            {
                data[i] = color.R;
                data[i + 1] = color.G;
                data[i + 2] = color.B;
            }
            return data;
        }

        /// <summary>
        /// Decodes image bytes, for checking their size and colors.
        /// </summary>
        public static Bitmap Decode(byte[] data)
        {
            return new Bitmap(new MemoryStream(data));
        }

        /// <summary>
        /// True when the two colors differ by at most 12 in each channel, as JPEG keeps them.
        /// </summary>
        public static bool Near(Color expected, Color actual)
        {
            return Math.Abs(expected.R - actual.R) <= 12 && Math.Abs(expected.G - actual.G) <= 12
                && Math.Abs(expected.B - actual.B) <= 12;
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
