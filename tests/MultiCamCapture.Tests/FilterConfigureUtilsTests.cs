/*
 * Checks the filter library file and the sticker lists. Values are written in en-US form even when
 * the thread culture is German. Categories are kept as semicolon-separated names. Entries whose
 * file is missing or is a GIF are dropped. A library without version attributes takes the
 * placement of the matching sample and comes back at the current version. Every library comes from
 * OpenLibrary, so each read goes to the file in the current store.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace MCLiveCapture.Tests
{
    [Collection("Store")]
    public class FilterConfigureUtilsTests
    {
        /// <summary>
        /// A fresh library read from the store, as the program's first use of Instance makes it.
        /// </summary>
        private static FilterConfigureUtils OpenLibrary()
        {
            // The constructor is not public, so reflection calls it with false; each call builds a
            // new library from the current store instead of reusing the shared Instance.
            return (FilterConfigureUtils)Activator.CreateInstance(typeof(FilterConfigureUtils),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { false }, null);
        }

        private static string LibraryFile()
        {
            // The library always sits as Filters.xml in the settings folder of the store that
            // XDG_CONFIG_HOME currently points at.
            return Path.Combine(ConfigureUtils.SettingsFolderPath, "Filters.xml");
        }

        [Fact]
        public void LibrarySavedUnderGermanCultureReloadsWithEnUsNumbers()
        {
            StoreFixture.NewStore();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma and orders dates day first, so this culture shows
            // whether saving ignores the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                FilterConfigureUtils library = OpenLibrary();
                library.AddFilter(new FilterItem
                {
                    SavedTime = new DateTime(2024, 12, 14, 5, 54, 0),
                    FilePath = @"C:\Settings\Filter\filter_20241214_0554_123456.png",
                    Position = 27,
                    RecordPositionX = -0.05,
                    RecordPositionY = -0.4,
                    RecordWidth = 0.684,
                    RecordHeight = 0.587,
                    Categories = ARStickersCategories.Hats | ARStickersCategories.MyFavorites,
                    IsSampleFilter = false,
                    DisplayName = "cap"
                });
                Assert.True(library.SaveXML());

                string text = File.ReadAllText(LibraryFile());
                // The date and the number appear in en-US form (month first, AM, point as decimal
                // separator) although the thread culture is German.
                Assert.Contains("SavedTime=\"12/14/2024 5:54:00 AM\"", text);
                Assert.Contains("RecordPositionX=\"-0.05\"", text);
                Assert.Contains("FilterVersion=\"V1.1\"", text);

                // A second library reads the saved file back under the same German culture, so the
                // values must also parse in en-US form.
                FilterItem item = Assert.Single(OpenLibrary().FilterItems);
                Assert.Equal(new DateTime(2024, 12, 14, 5, 54, 0), item.SavedTime);
                Assert.Equal(27, item.Position);
                Assert.Equal(-0.05, item.RecordPositionX);
                Assert.Equal(-0.4, item.RecordPositionY);
                Assert.Equal(0.684, item.RecordWidth);
                Assert.Equal(0.587, item.RecordHeight);
                Assert.Equal(ARStickersCategories.Hats | ARStickersCategories.MyFavorites, item.Categories);
                Assert.False(item.IsSampleFilter);
                Assert.Equal("cap", item.DisplayName);
            }
            finally
            {
                // Restoring the culture in finally keeps German formatting from leaking into later
                // tests on this thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CategoriesTextRoundTripsThroughTheLibraryFile()
        {
            StoreFixture.NewStore();
            // The first entry lists two categories with a trailing semicolon. The second has no
            // Categories attribute at all.
            File.WriteAllText(LibraryFile(),
                "<Filters>" +
                "<Filter SavedTime=\"1/2/2024 3:04:05 PM\" FilePath=\"a.png\" Position=\"1\" RecordPositionX=\"0\" RecordPositionY=\"0\" RecordWidth=\"1\" RecordHeight=\"1\" Categories=\"Hats;MyFavorites;\" IsSampleFilter=\"True\" FilterVersion=\"V1.1\" />" +
                "<Filter SavedTime=\"1/2/2024 3:04:05 PM\" FilePath=\"b.png\" Position=\"1\" RecordPositionX=\"0\" RecordPositionY=\"0\" RecordWidth=\"1\" RecordHeight=\"1\" IsSampleFilter=\"True\" FilterVersion=\"V1.1\" />" +
                "</Filters>");
            FilterConfigureUtils library = OpenLibrary();
            Assert.Equal(ARStickersCategories.Hats | ARStickersCategories.MyFavorites, library.FilterItems[0].Categories);
            // A filter with no Categories attribute falls into All.
            Assert.Equal(ARStickersCategories.All, library.FilterItems[1].Categories);
        }

        [Fact]
        public void StickerListDropsEntriesWhoseFileIsGoneOrIsAGif()
        {
            string folder = StoreFixture.NewStore();
            File.WriteAllText(Path.Combine(folder, "here.png"), "png");
            File.WriteAllText(Path.Combine(folder, "moving.gif"), "gif");
            string xml = Path.Combine(folder, "ARStickers.xml");
            File.WriteAllText(xml,
                "<Filters>" +
                "<Filter SavedTime=\"1/2/2024 3:04:05 PM\" FilePath=\"here.png\" Position=\"30\" RecordPositionX=\"0.5\" RecordPositionY=\"-1.25\" RecordWidth=\"1\" RecordHeight=\"1\" Categories=\"Glasses;\" IsSampleFilter=\"False\" />" +
                "<Filter SavedTime=\"1/2/2024 3:04:05 PM\" FilePath=\"gone.png\" Position=\"1\" RecordPositionX=\"0\" RecordPositionY=\"0\" RecordWidth=\"1\" RecordHeight=\"1\" IsSampleFilter=\"False\" />" +
                "<Filter SavedTime=\"1/2/2024 3:04:05 PM\" FilePath=\"moving.gif\" Position=\"1\" RecordPositionX=\"0\" RecordPositionY=\"0\" RecordWidth=\"1\" RecordHeight=\"1\" IsSampleFilter=\"False\" />" +
                "</Filters>");

            // Of the three entries, only here.png survives, because gone.png does not exist and
            // moving.gif is a GIF. Its relative FilePath is made absolute against the folder
            // passed in.
            FilterItem item = Assert.Single(FilterConfigureUtils.LoadFilters(xml, folder));
            Assert.Equal(Path.Combine(folder, "here.png"), item.FilePath);
            Assert.Equal(30, item.Position);
            Assert.Equal(-1.25, item.RecordPositionY);
            Assert.Equal(ARStickersCategories.Glasses, item.Categories);
            // This sticker list has no FilterVersion attribute, so the item takes
            // DefaultARFilterVersion.
            Assert.Equal(FilterConfigureUtils.DefaultARFilterVersion, item.FilterVersion);
            // A list file that does not exist gives null, not an empty list.
            Assert.Null(FilterConfigureUtils.LoadFilters(Path.Combine(folder, "none.xml"), folder));
        }

        [Fact]
        public void V10LibraryTakesTheSamplePlacementAndIsSavedAsV11()
        {
            string store = StoreFixture.NewStore();
            // The sample images and the per-culture sample list are placed next to the test
            // assembly, in SampleFilters and in a folder named after the UI culture, en-US, which
            // is set below.
            string exeDir = Path.GetDirectoryName(typeof(FilterConfigureUtils).Assembly.Location);
            string sampleDir = Path.Combine(exeDir, "SampleFilters");
            string cultureDir = Path.Combine(exeDir, "en-US");
            string sample = Path.Combine(sampleDir, "test-hat.png");
            string sampleXml = Path.Combine(cultureDir, "ARStickers.xml");
            string own = Path.Combine(store, "own.png");
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            Directory.CreateDirectory(sampleDir);
            Directory.CreateDirectory(cultureDir);
            try
            {
                File.WriteAllText(sample, "png");
                File.WriteAllText(own, "png");
                File.WriteAllText(sampleXml,
                    "<Filters><Filter SavedTime=\"1/2/2024 3:04:05 PM\" FilePath=\"test-hat.png\" Position=\"30\" RecordPositionX=\"0.25\" RecordPositionY=\"-0.75\" RecordWidth=\"1.5\" RecordHeight=\"0.5\" Categories=\"Hats;\" IsSampleFilter=\"True\" FilterVersion=\"V1.1\" /></Filters>");
                // A V1.0 library has no FilterVersion attribute.
                File.WriteAllText(LibraryFile(),
                    "<Filters>" +
                    "<Filter SavedTime=\"1/2/2024 3:04:05 PM\" FilePath=\"" + sample + "\" Position=\"27\" RecordPositionX=\"-0.9\" RecordPositionY=\"-0.6\" RecordWidth=\"0.7\" RecordHeight=\"0.6\" Categories=\"Hats;MyFavorites;\" IsSampleFilter=\"True\" />" +
                    "<Filter SavedTime=\"1/2/2024 3:04:05 PM\" FilePath=\"" + own + "\" Position=\"62\" RecordPositionX=\"0.1\" RecordPositionY=\"0.2\" RecordWidth=\"0.3\" RecordHeight=\"0.4\" Categories=\"Mouth;\" IsSampleFilter=\"False\" />" +
                    "</Filters>");

                // The first opening reads the V1.0 library and upgrades it. A second, separate
                // opening then shows what was written back to the file.
                OpenLibrary();

                var items = OpenLibrary().FilterItems;
                Assert.Equal(2, items.Count);
                // The entry pointing at the sample file takes its position and size from the
                // sample list (30, 0.25, -0.75, 1.5, 0.5) but keeps its own categories, Hats and
                // MyFavorites.
                Assert.Equal(30, items[0].Position);
                Assert.Equal(0.25, items[0].RecordPositionX);
                Assert.Equal(-0.75, items[0].RecordPositionY);
                Assert.Equal(1.5, items[0].RecordWidth);
                Assert.Equal(0.5, items[0].RecordHeight);
                Assert.Equal(ARStickersCategories.Hats | ARStickersCategories.MyFavorites, items[0].Categories);
                // The user's own filter is not a sample, so it keeps its own position and
                // placement.
                Assert.Equal(62, items[1].Position);
                Assert.Equal(0.1, items[1].RecordPositionX);
                Assert.All(items, i => Assert.Equal(FilterConfigureUtils.CurrentARFilterVersion, i.FilterVersion));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                File.Delete(sample);
                File.Delete(sampleXml);
                // Each folder is removed only if the test left it empty, so anything else already
                // there survives.
                if (Directory.GetFileSystemEntries(sampleDir).Length == 0) Directory.Delete(sampleDir);
                if (Directory.GetFileSystemEntries(cultureDir).Length == 0) Directory.Delete(cultureDir);
            }
        }
    }
}
