using System.Drawing;
using System.IO;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Image helpers for the profile image.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Gets the size of a JPEG file from its frame header, without decoding its pixels.
        /// </summary>
        public static Size GetJpegImageSize(string path)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.ReadByte() != 0xFF || reader.ReadByte() != 0xD8)
                {
                    throw new InvalidDataException(path + " is not a JPEG file.");
                }

                while (true)
                {
                    // A segment is 0xFF (maybe repeated), a code, then a big-endian length that
                    // counts itself.
                    byte marker;
                    do
                    {
                        marker = reader.ReadByte();
                    } while (marker == 0xFF);
                    int length = ReadBigEndian(reader);
                    // SOF0 to SOF15, but for DHT (C4), JPG (C8) and DAC (CC), hold the frame size.
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        reader.ReadByte();
                        int height = ReadBigEndian(reader);
                        int width = ReadBigEndian(reader);
                        return new Size(width, height);
                    }
                    reader.BaseStream.Seek(length - 2, SeekOrigin.Current);
                }
            }
        }

        /// <summary>
        /// Gets a copy of the image scaled to fit both bounds with its aspect ratio kept, or the
        /// image itself when it already fits. A bound of 0 or less is not applied.
        /// </summary>
        public static Image ScaleImage(Image image, int maxWidth, int maxHeight)
        {
            Size size = DigitalSlideFile.CalculateThumbnailSize(image.Size, maxWidth, maxHeight);
            if (size == image.Size)
            {
                return image;
            }

            return new Bitmap(image, size);
        }

        private static int ReadBigEndian(BinaryReader reader)
        {
            return (reader.ReadByte() << 8) | reader.ReadByte();
        }
    }
}
