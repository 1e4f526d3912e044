/*
 * Opens the slide named by the first argument, prints its header values, pyramid layers and ROIs
 * to standard output, then writes the bytes from GetThumbnail to the path in the second argument.
 * The slide is disposed when its using block ends, which is after the thumbnail is written.
 */
using System;
using System.IO;
using Syvator.DigitalSlide;

namespace SlideInfo
{
    /// <summary>
    /// Prints a slide's properties and writes its thumbnail:
    /// SlideInfo.exe &lt;slide path&gt; &lt;thumbnail.jpg&gt;
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            // Any argument count other than two prints the usage to standard error and returns
            // exit code 1 without opening a file.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: SlideInfo.exe <slide path> <thumbnail.jpg>");
                return 1;
            }

            using (DigitalSlideFile slide = new DigitalSlideFile(args[0]))
            {
                Console.WriteLine("Name:      " + slide.SlideName);
                Console.WriteLine("File size: " + slide.FileSize);
                Console.WriteLine("Objective: " + slide.ScanObjective);
                Console.WriteLine("Scale:     " + slide.Scale + " um/pixel");
                Console.WriteLine("Size:      " + slide.Width + " x " + slide.Height);
                Console.WriteLine("Tiers:     " + slide.TierCount);
                foreach (LayerInfo layer in slide.Layers)
                {
                    Console.WriteLine("Layer {0}: scale {1}, {2} x {3} tiles", layer.Index, layer.Scale, layer.Rows, layer.Cols);
                }
                foreach (ROI roi in slide.ROIs)
                {
                    Console.WriteLine("ROI {0}: ({1}, {2}) - ({3}, {4})", roi.LinkId, roi.X1, roi.Y1, roi.X2, roi.Y2);
                }
                // File.WriteAllBytes creates the file or replaces one already at that path with
                // the thumbnail bytes as they are returned.
                File.WriteAllBytes(args[1], slide.GetThumbnail());
            }

            return 0;
        }
    }
}
