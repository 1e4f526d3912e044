/*
 * Checks the static helpers that find and classify slides on disk, and the Slide and SlideINI
 * classes that list a slide's files and read or write its info.ini. Every test builds its files
 * under a fresh SlideMaker root with Touch, and Dispose deletes that root. SlideFormat reports why
 * a check failed through its static ErrorMessage, so each check is followed by a read of that
 * message.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Syvator.DigitalSlide.Tests
{
    /// <summary>
    /// Slide paths, file checks, finding slides, listing a slide and its info.ini.
    /// </summary>
    public class SlideFolderTests : IDisposable
    {
        private SlideMaker m_Maker = new SlideMaker();

        public void Dispose()
        {
            m_Maker.Dispose();
        }

        private string Touch(params string[] parts)
        {
            // parts may name nested folders; these are created first so that WriteAllText can
            // succeed.
            string path = Path.Combine(m_Maker.Root, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Four bytes of content, which is why a one-file slide below measures 4.
            File.WriteAllText(path, "data");
            return path;
        }

        [Fact]
        public void GetSlideNames_DataFileGetsDsmetaFolder()
        {
            string file = Touch("a.svs");
            // A single data file is a one-file slide named after the file without its extension,
            // and this call creates the .dsmeta folder beside it to hold its info.ini.
            SlideNameInfo info = SlideNameParser.GetSlideNames(file);

            Assert.True(info.IsOneFile);
            Assert.Equal("a", info.SlideName);
            Assert.True(Directory.Exists(file + ".dsmeta"));
            Assert.Equal(Path.Combine(file + ".dsmeta", "info.ini"), info.InfoIniName);
        }

        [Fact]
        public void GetSlideNames_FolderPicksDataFileInOrder()
        {
            // Files are added one at a time to show the order of preference: .mds over .svs over
            // .ndpi.
            string dir = Path.GetDirectoryName(Touch("f", "c.ndpi"));
            Assert.EndsWith("c.ndpi", SlideNameParser.GetSlideNames(dir).DataFileName);
            Touch("f", "b.svs");
            Assert.EndsWith("b.svs", SlideNameParser.GetSlideNames(dir).DataFileName);
            Touch("f", "a.mds");
            SlideNameInfo info = SlideNameParser.GetSlideNames(dir);
            Assert.EndsWith("a.mds", info.DataFileName);
            // A folder slide keeps info.ini in the folder itself.
            Assert.False(info.IsOneFile);
            Assert.Equal(Path.Combine(dir, "info.ini"), info.InfoIniName);
        }

        [Fact]
        public void GetSlideNames_NoDataFileOrNoPathThrows()
        {
            string dir = Path.GetDirectoryName(Touch("f", "info.ini"));
            // A folder holding only info.ini and a path that does not exist both throw
            // SlidePathException.
            Assert.Throws<SlidePathException>(() => SlideNameParser.GetSlideNames(dir));
            Assert.Throws<SlidePathException>(() => SlideNameParser.GetSlideNames(Path.Combine(m_Maker.Root, "none")));
        }

        [Fact]
        public void SlideFormat_ChecksFilesAndFolders()
        {
            // Only the .mds extension counts as main data file, in any letter case; a bare "mds"
            // has no extension.
            Assert.True(SlideFormat.IsMainDataFile("a.MDS"));
            Assert.False(SlideFormat.IsMainDataFile("a.svs"));
            Assert.False(SlideFormat.IsMainDataFile("mds"));

            Assert.True(SlideFormat.IsValidFile(new FileInfo(Touch("f", "a.mds"))));
            // ErrorMessage is reset to empty on success and holds the reason for the most recent
            // failure.
            Assert.Equal(string.Empty, SlideFormat.ErrorMessage);
            Assert.False(SlideFormat.IsValidFile(new FileInfo(Touch("f", "run.exe"))));
            Assert.Equal("The file type is not supported.", SlideFormat.ErrorMessage);
            Assert.False(SlideFormat.IsValidFile(new FileInfo(Touch("f", ".hidden"))));
            Assert.Equal("The file is hidden.", SlideFormat.ErrorMessage);
            Assert.False(SlideFormat.IsValidFile(new FileInfo(Path.Combine(m_Maker.Root, "none"))));
            Assert.Equal("The file does not exist.", SlideFormat.ErrorMessage);

            DirectoryInfo dir = new DirectoryInfo(Path.Combine(m_Maker.Root, "f"));
            // The folder holds a.mds but no info.ini yet, so it is not a slide; once info.ini
            // exists, it is.
            Assert.False(SlideFormat.IsValidSlide(dir));
            Assert.StartsWith("The folder is not a digital slide", SlideFormat.ErrorMessage);
            Touch("f", "info.ini");
            Assert.True(SlideFormat.IsValidSlide(dir));
        }

        [Fact]
        public void GetSubSlides_FindsEachSlideOnce()
        {
            string top = Touch("tree", "a.svs");
            string nested = Touch("tree", "sub", "deep", "b.ndpi");
            Touch("tree", "folder", "x.mds");
            Touch("tree", "folder", "info.ini");
            Touch("tree", "folder", "inner", "y.mds");
            Touch("tree", "folder", "inner", "info.ini");
            Touch("tree", "folder", "inner", "z.svs");
            string single = Touch("single.svs");

            // The directory is searched for slides, while each file argument is kept only when it
            // is a slide, so other.txt is dropped.
            string[] slides = SlideFinder.GetSubSlides(Path.Combine(m_Maker.Root, "tree"), single, Touch("other.txt"));

            // The folder with x.mds and info.ini is one folder slide, and nothing inside it is
            // listed again, neither inner nor z.svs; slide files elsewhere count once each,
            // however deep.
            Assert.Equal(new[] { top, nested, Path.Combine(m_Maker.Root, "tree", "folder"), single }.OrderBy(s => s),
                slides.OrderBy(s => s));
        }

        [Fact]
        public void Slide_ListsFolderSlide()
        {
            string dir = Path.GetDirectoryName(Touch("s", "s.mds"));
            Touch("s", "info.ini");
            Touch("s", "case", "a.txt");
            Touch("s", "run.exe");
            Touch("s", ".hidden");
            Touch("s", ".meta", "b.txt");

            Slide slide = new Slide(dir);

            // Folders are listed relative to the slide's parent; .meta is left out, as are run.exe
            // and .hidden among the files.
            Assert.Equal(new[] { "s", Path.Combine("s", "case") }, slide.SlideDirs.Select(d => d.RelativePath));
            // Sorting a.txt last keeps the slide's own top-level files first, in name order.
            Assert.Equal(new[] { "info.ini", "s.mds", "a.txt" }, slide.SlideFiles.Select(f => f.Name).OrderBy(n => n == "a.txt").ThenBy(n => n));
            Assert.Equal(slide.SlideFiles.Sum(f => f.Length), slide.SlideLength);
            string guid = slide.Guid;
            // A second Slide on the same folder reports the same Guid.
            Assert.Equal(guid, new Slide(dir).Guid);

            // Extra data is listed under the given subfolder name below the slide and is counted
            // in SlideLength.
            slide.addExtraData(Touch("extra.txt"), "more");
            Assert.Equal(Path.Combine("s", "more", "extra.txt"), slide.SlideFiles.Last().RelativePath);
            Assert.Equal(slide.SlideFiles.Sum(f => f.Length), slide.SlideLength);
        }

        [Fact]
        public void Slide_OneFileSlideUsesDsmetaInfoIni()
        {
            string file = Touch("a.mds");
            Directory.CreateDirectory(file + ".dsmeta");
            File.WriteAllLines(Path.Combine(file + ".dsmeta", "info.ini"),
                new[] { "[link]", "linknum=1", "[link0]", "x1=5" });

            Slide slide = new Slide(file);

            // The one-file slide is listed as if it were in a folder named after it, with
            // SlideLength 4 from the content Touch wrote.
            Assert.Equal(Path.Combine("a", "a.mds"), slide.SlideFiles.Single().RelativePath);
            Assert.Equal("a", slide.SlideDirs.Single().Name);
            Assert.Equal(4, slide.SlideLength);
            // ROIs come from the info.ini in the .dsmeta folder.
            Assert.Equal(5, slide.GetROIs().Single().X1);
            slide.ChangeGuid("g1");
            // ChangeGuid persists, so a new Slide reads g1.
            Assert.Equal("g1", new Slide(file).Guid);
        }

        [Fact]
        public void Slide_MissingFolderThrows()
        {
            Assert.Throws<SlidePathException>(() => new Slide(Path.Combine(m_Maker.Root, "none")));
        }

        [Fact]
        public void SlideINI_ReadsWritesAndDefaults()
        {
            string path = Path.Combine(m_Maker.Root, "info.ini");
            SlideINI ini = new SlideINI(path);
            // With no info.ini, every getter falls back to its default: scale 1, objective 40, one
            // tier, width 0.
            Assert.Equal(1.0, ini.GetScale());
            Assert.Equal(40, ini.GetScanObjective());
            Assert.Equal(1, ini.GetTierCount());
            Assert.Equal(0, ini.GetWidth());
            Assert.Equal(string.Empty, ini.Read("info", "none"));

            // Comment lines, blank lines, section and key case, and spaces around names and values
            // must all be tolerated.
            File.WriteAllLines(path, new[] { "; slide", "[Info]", " MifWidth = 640 ", "scanlens=abc", "", "[other]", "k=v" });
            Assert.Equal(640, ini.GetWidth());
            Assert.Equal(40, ini.GetScanObjective());
            // The unparsable scan lens falls back to 40, and afterwards the key reads as "40", so
            // the fallback has been written into the file.
            Assert.Equal("40", ini.Read("info", "scanlens"));

            ini.SetHeight(480);
            ini.Write("new", "key", "value");
            Assert.Equal(480, ini.GetHeight());
            Assert.Equal("value", ini.Read("NEW", "KEY"));
            Assert.Equal("v", ini.Read("other", "k"));
            // Writing keeps the leading comment line.
            Assert.StartsWith("; slide", File.ReadAllText(path));
        }

        [Fact]
        public void SlideINI_WritesReadsAndDeletesROIs()
        {
            string path = Path.Combine(m_Maker.Root, "info.ini");
            SlideINI ini = new SlideINI(path);
            ROI[] rois =
            {
                new ROI { LinkId = "link0", X1 = 1, Y1 = 2, X2 = 3, Y2 = 4, Lens = 20, Rows = 5, Cols = 6, HasPicture = true },
                new ROI { LinkId = "link4", X1 = 7 }
            };
            // Each ROI goes to the section named by its LinkId, and the ID read back is the number
            // in that name: link0 and link4 give 0 and 4.
            ini.UpdateROIs(rois);
            ini.UpdateROICount(2);

            ROI first = ini.GetROIs()[0];
            Assert.Equal(new[] { 0, 4 }, ini.GetROIs().Select(r => r.ID));
            // Rows and Cols come back as unsigned values.
            Assert.Equal(new object[] { 1, 2, 3, 4, 20, 5u, 6u, true },
                new object[] { first.X1, first.Y1, first.X2, first.Y2, first.Lens, first.Rows, first.Cols, first.HasPicture });

            // linknum 1 searches link0 to link2 only, unless maxID reaches further.
            ini.DeleteROIs(new[] { rois[0] });
            ini.UpdateROICount(1);
            Assert.DoesNotContain("[link0]", File.ReadAllText(path));
            Assert.Empty(ini.GetROIs());
            ini.Write("info", "maxID", "4");
            // With maxID at 4, the search reaches link4.
            Assert.Equal(7, ini.GetROIs().Single().X1);

            ini.DeleteROIs(ini.GetROIs());
            // Deleting all ROIs removes their sections.
            Assert.DoesNotContain("[link4]", File.ReadAllText(path));
        }
    }
}
