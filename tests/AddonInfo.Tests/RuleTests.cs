/*
 * Pins down the smaller rules the loaders depend on. These are culture lists, per-language text
 * selection, name matching for tile types, locations and colours with their log messages, file
 * lookup beside the XML with bitmap clamping, and the small-grid steps. Each test writes at most
 * one package into a rules folder under the fixture root and reads it back directly.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace Evritra.SimpleTap.AddonInfo.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, with the test command's culture en-US.
    /// </summary>
    public class RuleTests : AddonTestBase
    {
        public RuleTests(AddonFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Every call overwrites the same file, so a test sees only its own package.
        /// </summary>
        private string WritePackage(string body) =>
            AddonFixture.Write(Path.Combine(Fixture.Root, "rules", "package.xml"), AddonFixture.Package("Rules", body));

        [Fact]
        public void Cultures_ListsIncludeAndExcludeTheCurrentCulture()
        {
            // Under en-US, fr and xx-nowhere miss, and en matches as the parent culture. NOT fr
            // alone includes nothing, and *, NOT en excludes en-US through its parent. The
            // explicit en-us plus * applies, and NOT EN-US, compared ignoring case, beats the
            // broader en.
            string[] lists = { "fr", "en", "NOT fr", "*, NOT en", "en-us, NOT fr, *", "en, not EN-US", "xx-nowhere" };
            string xml = WritePackage(string.Concat(lists.Select(c => AddonFixture.Tile(c, "Launcher", "lock", $"<Cultures>{c}</Cultures>"))));

            bool[] applicable = new SimpleTapXmlPackage(xml).Tiles.Select(t => t.IsApplicableToCulture).ToArray();

            Assert.Equal(new[] { false, true, false, false, true, false, false }, applicable);
        }

        [Fact]
        public void LocalInfo_TheMostSpecificLanguageWinsEachText()
        {
            string xml = WritePackage(AddonFixture.Tile("Texts", "Launcher", "lock",
                "<LocalInfo><Title>plain</Title><Description>plain text</Description><Tip>plain tip</Tip><String Id=\"a\"><Value>plain a</Value></String><String Id=\"b\"><Value>plain b</Value></String></LocalInfo>"
                + "<LocalInfo Lang=\"EN-US\"><Title>us</Title><Keywords><Keyword>us1</Keyword></Keywords><String Id=\"a\"><Value>us a</Value></String></LocalInfo>"
                + "<LocalInfo Lang=\"en\"><Title>en</Title><Description>en text</Description><Keywords><Keyword>en1</Keyword><Keyword>en2</Keyword></Keywords></LocalInfo>"
                + "<LocalInfo Lang=\"FR\"><Title>fr</Title><Tip>fr tip</Tip></LocalInfo>"));

            // Each text comes from the most specific LocalInfo that supplies it. Title comes from
            // EN-US, Description from en because EN-US has none, and Tip from the plain block
            // since FR does not apply. Keywords come whole from EN-US rather than merged, while
            // string ids are picked one by one.
            TileInfo tile = new SimpleTapXmlPackage(xml).Tiles.Single();

            Assert.Equal("us", tile.Title);
            Assert.Equal("en text", tile.Description);
            Assert.Equal("plain tip", tile.Tip);
            Assert.Equal(new[] { "us1" }, tile.Keywords);
            Assert.Equal("us a", tile.StringTable["a"]);
            Assert.Equal("plain b", tile.StringTable["b"]);
        }

        [Fact]
        public void TileTypeLocationAndColour_MatchNamesInAnyCaseAndLogTheRest()
        {
            using (LogCapture log = new LogCapture())
            {
                Assert.Equal(TileType.ThirdParty, TileLoader.getTileType("thirdParty"));
                // A null type gives Unknown without logging; only a non-empty unknown name logs an
                // error.
                Assert.Equal(TileType.Unknown, TileLoader.getTileType(null));
                Assert.DoesNotContain("Unknown tile type", log.ToString());
                Assert.Equal(TileType.Unknown, TileLoader.getTileType("Bogus"));
                Assert.Contains("Error: getTileType: Unknown tile type", log.ToString());

                TileInfo tile = new TileInfo { TileName = "Odd" };
                Assert.Equal(TileLocation.Top, tile.convertLocation("top"));
                // An unknown location falls back to Center and logs the exception text.
                Assert.Equal(TileLocation.Center, tile.convertLocation("Nowhere"));
                Assert.Contains("Exception: convertLocation: Invalid argument: Nowhere", log.ToString());

                // The setter logs a warning naming the tile and the colour rather than throwing.
                tile.BackgroundColor = "Mauve";
                Assert.Contains("Warning: setTileBackgroundColor: Tile: Odd. Invalid color: Mauve.", log.ToString());
            }
        }

        [Fact]
        public void Files_ResolveBesideTheXmlAndBitmapsAreClampedTo50To100()
        {
            string folder = Path.Combine(Fixture.Root, "files");
            string tall = AddonFixture.WriteImage(Path.Combine(folder, "tall.png"), 30, 200);
            AddonFixture.WriteImage(Path.Combine(folder, "square.png"), 80, 80);

            string found = "unchanged";
            // A relative name resolves against the XML file's folder, and with a null XML path an
            // absolute path is accepted as it is. On failure the ref value is left untouched.
            Assert.True(TileLoader.getValidFilePath(Path.Combine(folder, "tile.xml"), "square.png", ref found));
            Assert.Equal(Path.Combine(folder, "square.png"), found);
            Assert.True(TileLoader.getValidFilePath(null, tall, ref found));
            Assert.Equal(tall, found);
            found = "unchanged";
            Assert.False(TileLoader.getValidFilePath(Path.Combine(folder, "tile.xml"), "missing.png", ref found));
            Assert.Equal("unchanged", found);

            // Each side is clamped on its own to 50 through 100: 30 by 200 becomes 50 by 100,
            // while 80 by 80 is kept.
            Assert.Equal(new Size(50, 100), TileLoader.GetBitmapForFile(tall).Size);
            Assert.Equal(new Size(80, 80), TileLoader.GetBitmapForFile(Path.Combine(folder, "square.png")).Size);
            Assert.Null(TileLoader.GetBitmapForFile(Path.Combine(folder, "missing.png")));
        }

        [Fact]
        public void SmallGrids_StepFromTwoToFourRowsOfFive()
        {
            // Small counts keep 5 per row and add rows: 10 tiles fit 5 by 2, 11 need a third row,
            // and 20 fill 5 by 4. Past the maximum count the row width stops growing.
            Assert.Equal(new[] { 2, 3, 4 }, new[] { 10, 11, 20 }.Select(TileInfo.GetNumberOfTilesPerColumn));
            Assert.Equal(new[] { 5, 5, 5 }, new[] { 10, 11, 20 }.Select(TileInfo.GetNumberOfTilesPerRow));
            Assert.Equal(TileInfo.GetNumberOfTilesPerRow(91), TileInfo.GetNumberOfTilesPerRow(500));
        }
    }
}
