/*
 * Exercises each public job of the tile and theme library against the fixture's folders and
 * registry. The jobs are: loading the tile list and themes, parsing both package formats, saving
 * new and changed tiles, building launcher tiles, and resolving images. They also include sizing
 * the grid, choosing labels and registry keys, contained-browser settings and the version check.
 * Each test writes only user-side files and user registry values, which the base class clears
 * before the next test, and reads results back through the same loaders a launcher uses.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using Evritra.SimpleTapResources;
using Xunit;

namespace Evritra.SimpleTap.AddonInfo.Tests
{
    /// <summary>
    /// One test for each job of the library.
    /// </summary>
    public class JobTests : AddonTestBase
    {
        public JobTests(AddonFixture fixture) : base(fixture)
        {
        }

        private static TileInfo[] LoadTiles()
        {
            // TileLoader fills the list from its constructor; the cast turns the untyped ArrayList
            // into TileInfo for the LINQ queries.
            ArrayList list = new ArrayList();
            new TileLoader(list);
            return list.Cast<TileInfo>().ToArray();
        }

        /// <summary>
        /// Reads the centre pixel of a 100 by 100 image, which for the built-in colour backgrounds
        /// shows their fill colour.
        /// </summary>
        private static bool IsColor(Image image, Color color) =>
            ((Bitmap)image).GetPixel(50, 50).ToArgb() == color.ToArgb();

        [Fact]
        public void TileList_ReadsTheFourFoldersInOrderAndAppliesSavedSettings()
        {
            // Nested subfolders under both the user and the all-users XML folders are found; the
            // 1.2 file uses the older lowercase format with no name element.
            AddonFixture.Write(Path.Combine(Fixture.UserXml, "sub", "mine.xml"), AddonFixture.Package("Mine", AddonFixture.Tile("Mine", "Launcher", "lock")));
            AddonFixture.Write(Path.Combine(Fixture.AllUsersXml, "a", "b", "shared.xml"), AddonFixture.Package("Shared", AddonFixture.Tile("Shared", "Launcher", "browser")));
            AddonFixture.Write(Path.Combine(Fixture.User12, "old.xml"),
                "<tile version=\"1.2\"><type>launcher</type><path>lock</path><backcolor>green</backcolor><defaultposition order=\"4\" location=\"bottom\" /></tile>");
            // Saved settings sit under Add-ons, the company and the tile name. They override the
            // package with position 5,7, workspace 2, a red background and the caption Locked.
            SetUserValue(@"Add-ons\Acme\Lock", "PosX", 5);
            SetUserValue(@"Add-ons\Acme\Lock", "PosY", 7);
            SetUserValue(@"Add-ons\Acme\Lock", "Workspace", 2);
            SetUserValue(@"Add-ons\Acme\Lock", "BkColor", "red");
            SetUserValue(@"Add-ons\Acme\Lock", "Caption", "Locked");

            TileInfo[] tiles = LoadTiles();

            // The order is program folder, user folder, all-users folder, then the 1.2 folder.
            // Future is left out because it needs version 3.0, the top-level file is not read, and
            // the old tile takes its file name as its name.
            Assert.Equal(new[] { "Lock", "Web", "Screen", "Mine", "Shared", "old.xml" }, tiles.Select(t => t.TileName));
            TileInfo lockTile = tiles[0];
            Assert.Equal(new System.Windows.Point(5, 7), lockTile.m_InitLocation);
            Assert.Equal(2, lockTile.Workspace);
            Assert.Equal("red", lockTile.BackgroundColor);
            Assert.True(IsColor(lockTile.BackgroundImage, Color.Red));
            Assert.Equal("Locked", lockTile.Description);
            Assert.Equal(SpecialLauncherTile.Lock, lockTile.SpecialLauncherType);
            // Tiles from the program folder come back not deletable and the others deletable; the
            // old tile's order 4 comes from its defaultposition attribute.
            Assert.Equal(new[] { false, false, false, true, true, true }, tiles.Select(t => t.Deleteable));
            Assert.Equal(4, tiles[5].Order);
        }

        [Fact]
        public void Themes_FitTheCultureWithTheDefaultFirstAndTheCurrentMarked()
        {
            // The stored value differs in case from the company and theme names, so marking the
            // Dark theme current shows the match ignores case.
            SetUserValue(@"Settings\Themes", "CurrentTheme", @"acme\DARK");

            Theme[] themes = new ThemeLoader().LoadThemes();

            // Default comes first although the file lists Dark before it, Paris is dropped under
            // en-US, and Global stays because only French is excluded.
            Assert.Equal(new[] { "Default", "Dark", "Global" }, themes.Select(t => t.Info.Name));
            Assert.Equal(new[] { false, true, false }, themes.Select(t => t.IsCurrent));
            Assert.All(themes, t => Assert.Equal("Acme", t.Company));
            // PathToTheme is the folder holding the themes XML, not the file itself.
            Assert.Equal(Path.GetDirectoryName(Fixture.ThemesXml), themes[0].PathToTheme);
        }

        [Fact]
        public void Package_ReadsThe13And12Formats()
        {
            SimpleTapXmlPackage package = new SimpleTapXmlPackage(Fixture.TilesXml);
            Assert.True(package.isValid());
            // The capitalised format with a Package root reads as Tile13, and NumberOfSubpackages
            // counts its three tiles.
            Assert.Equal(PackageType.Tile13, package.PackageType);
            Assert.Equal("AcmeTiles", package.Name);
            Assert.Equal(new Version(1, 5), package.Version);
            Assert.Equal("Acme", package.Author.Company);
            Assert.Equal(new Guid("0b9d6b43-51a8-4d6e-9f55-6f7c1e2a3b4c"), package.ID);
            Assert.Equal(3, package.NumberOfTiles);
            Assert.Equal(3, package.NumberOfSubpackages);
            Assert.Equal("Lock it", package.Tiles[0].Title);
            // The Web tile has no title of its own and takes the package-level title.
            Assert.Equal("Acme tiles", package.Tiles[1].Title);

            // Asking for themes yields the four themes and no tiles, while asking a themes file
            // for tiles gives no subpackages at all.
            SimpleTapXmlPackage themes = new SimpleTapXmlPackage(Fixture.ThemesXml, DesiredPackageType.Theme);
            Assert.Equal(4, themes.NumberOfThemes);
            Assert.Equal(0, themes.NumberOfTiles);
            Assert.Equal(0, new SimpleTapXmlPackage(Fixture.ThemesXml, DesiredPackageType.Tile).NumberOfSubpackages);

            // A lowercase tile root with version 1.2 reads as Tile12 and still counts as valid.
            string old = AddonFixture.Write(Path.Combine(Fixture.Root, "old12.xml"), "<tile version=\"1.2\"><type>toggle</type><path>screenlock</path></tile>");
            SimpleTapXmlPackage package12 = new SimpleTapXmlPackage(old);
            Assert.Equal(PackageType.Tile12, package12.PackageType);
            Assert.Equal(TileType.Toggle, package12.Tiles.Single().Type);
            Assert.True(package12.isValid());
        }

        [Fact]
        public void Save_StoresUserTilesUnderTheNextFreeNameAndRewritesOnlyExistingFiles()
        {
            const string url = "https://www.example.com/news";
            TileInfo first = TileLoader.BuildTileInfoFromFileName(url, SpecialLauncherTile.Browser, 0);
            TileInfo second = TileLoader.BuildTileInfoFromFileName(url, SpecialLauncherTile.Browser, 0);
            SimpleTapXmlPackage.StoreXmlInfo(first);
            SimpleTapXmlPackage.StoreXmlInfo(second);

            // Storing moves the XML into the user folder with a user_ prefix and the address
            // stripped of its colon and slashes. The second store finds that name taken and
            // appends 1, and saved files require version 2.0, the installed version.
            Assert.Equal(Path.Combine(Fixture.UserXml, "user_httpswww.example.comnews.xml"), first.XmlFileName);
            Assert.Equal(Path.Combine(Fixture.UserXml, "user_httpswww.example.comnews1.xml"), second.XmlFileName);
            Assert.Contains("ReqdVersion=\"2.0\"", File.ReadAllText(first.XmlFileName));

            first.Workspace = 3;
            // Rewriting an existing file keeps its settings. After a reload the workspace, browser
            // type and address are unchanged, and the label falls back to the host.
            SimpleTapXmlPackage.UpdateAndSaveXmlInfo(first);
            TileInfo loaded = LoadTiles().Single(t => t.XmlFileName == first.XmlFileName);
            Assert.Equal(3, loaded.Workspace);
            Assert.Equal(SpecialLauncherTile.Browser, loaded.SpecialLauncherType);
            Assert.Equal(url, loaded.Parameters);
            Assert.Equal("www.example.com", loaded.TileLabel);

            // This file is written by hand so it carries a French text and a French-only culture
            // list that the en-US run does not use.
            AddonFixture.Write(Path.Combine(Fixture.UserXml, "toggle.xml"), AddonFixture.Package("Toggle", AddonFixture.Tile("Toggle", "Toggle", "screenlock",
                "<ToggleImage>screenlockoff</ToggleImage><ToggleBackColor>pink</ToggleBackColor><LocalInfo Lang=\"FR\"><Title>fr</Title></LocalInfo><LocalInfo><Title>plain</Title></LocalInfo><Cultures>fr</Cultures>")));
            // Rewriting keeps the French text in the file even though the loaded title is the
            // plain one. The tile still loads although it does not apply to the culture.
            SimpleTapXmlPackage.UpdateAndSaveXmlInfo(LoadTiles().Single(t => t.TileName == "Toggle"));
            TileInfo toggle = LoadTiles().Single(t => t.TileName == "Toggle");
            Assert.NotNull(toggle.ToggleImage);
            Assert.Equal("pink", toggle.ToggleBackgroundColor);
            Assert.Equal("plain", toggle.Title);
            Assert.False(toggle.IsApplicableToCulture);
            Assert.Contains("<Title>fr</Title>", File.ReadAllText(toggle.XmlFileName));

            TileInfo missing = new TileInfo { XmlFileName = Path.Combine(Fixture.UserXml, "missing.xml") };
            // A tile whose file does not exist is not saved, so the update does not create the
            // file.
            SimpleTapXmlPackage.UpdateAndSaveXmlInfo(missing);
            Assert.False(File.Exists(missing.XmlFileName));
        }

        [Fact]
        public void NewLauncherTile_ForAProgramAWebLinkAndAContainedBrowser()
        {
            string program = AddonFixture.Write(Path.Combine(Fixture.Root, "tools", "app.exe"), "program");
            // For a program, Assembly is its path and the XML goes beside it with .xml appended;
            // an image is produced and the background defaults to black.
            TileInfo launcher = TileLoader.BuildTileInfoFromFileName(program, SpecialLauncherTile.None, 1);
            Assert.Equal(program, launcher.Assembly);
            Assert.NotNull(launcher.Image);
            Assert.Equal(program + ".xml", launcher.XmlFileName);
            Assert.Equal(1, launcher.Workspace);
            Assert.True(IsColor(launcher.BackgroundImage, Color.Black));

            // Before storing, a browser tile's XML name is the address without colon and slashes;
            // Assembly is the browser keyword and the address goes into Parameters.
            TileInfo browser = TileLoader.BuildTileInfoFromFileName("https://www.example.com/news", SpecialLauncherTile.Browser, 0);
            Assert.EndsWith("httpswww.example.comnews.xml", browser.XmlFileName);
            Assert.Equal("browser", browser.Assembly);
            Assert.Equal("https://www.example.com/news", browser.Parameters);

            TileInfo contained = TileLoader.BuildTileInfoFromFileName("https://www.example.com/", SpecialLauncherTile.ContainedBrowser, 0);
            Assert.Equal(TileLoader.CONTAINEDBROWSER, contained.Assembly);
            Assert.Equal(SpecialLauncherTile.ContainedBrowser, contained.SpecialLauncherType);

            Bitmap image = new Bitmap(20, 20);
            // The longer overload keeps the given image object itself, takes the description as
            // given and turns the colour name into its background.
            TileInfo full = TileLoader.BuildTileInfoFromFileName("https://www.example.com/", SpecialLauncherTile.Browser, 0, image, "Example", "example.png", "Teal");
            Assert.Same(image, full.Image);
            Assert.Equal("Example", full.Description);
            Assert.True(IsColor(full.BackgroundImage, Color.Teal));

            // An empty path yields null instead of a tile.
            Assert.Null(TileLoader.BuildTileInfoFromFileName("", SpecialLauncherTile.None, 0));
        }

        [Fact]
        public void TileImages_FromColoursFilesAndKeywords()
        {
            Assert.True(IsColor(new TileInfo { BackgroundColor = "Teal" }.BackgroundImage, Color.Teal));
            // The toggle colour lookup accepts GREY in upper case for gray and returns null for an
            // unknown name such as mauve.
            Assert.True(IsColor(TileInfo.getTileToggleBackgroundColor("GREY"), Color.Gray));
            Assert.Null(TileInfo.getTileToggleBackgroundColor("mauve"));

            string xml = Path.Combine(Fixture.Root, "images", "tile.xml");
            AddonFixture.WriteImage(Path.Combine(Fixture.Root, "images", "small.png"), 10, 10);
            // Image files are looked up beside the XML, and toggle and logo images come back 100
            // by 100 even from a 10 by 10 file. A keyword such as screenlockoff gives a built-in
            // image, and anything unmatched gives null.
            Assert.Equal(new Size(100, 100), TileLoader.getToggleImage(xml, "small.png").Size);
            Assert.Equal(new Size(100, 100), TileLoader.getLogoImage(xml, "small.png").Size);
            Assert.NotNull(TileLoader.getToggleImage(xml, "screenlockoff"));
            Assert.Null(TileLoader.getToggleImage(xml, "nothing"));
            Assert.Null(TileLoader.getLogoImage(xml, "nothing.png"));

            TileInfo keyword = new TileInfo { Type = TileType.Launcher, Assembly = "lock", AltImage = "lock", XmlFileName = xml };
            // initTileInfo takes the tile by ref and fills it in; the lock keyword sets the
            // special launcher type and a built-in image.
            Assert.True(TileLoader.initTileInfo(ref keyword));
            Assert.Equal(SpecialLauncherTile.Lock, keyword.SpecialLauncherType);
            Assert.NotNull(keyword.Image);

            TileInfo fromFile = new TileInfo { Type = TileType.Toggle, Assembly = "wireless", AltImage = "small.png", ToggleBackgroundColor = "pink", XmlFileName = xml };
            Assert.True(TileLoader.initTileInfo(ref fromFile));
            // A tile image read from a file goes through the 50 to 100 clamp instead, so 10 by 10
            // becomes 50 by 50.
            Assert.Equal(new Size(50, 50), fromFile.Image.Size);
            Assert.True(IsColor(fromFile.ToggleBackgroundImage, Color.Pink));
        }

        [Fact]
        public void TileGrid_FollowsThePrimaryScreen()
        {
            // The expected maxima give 13 times 7, or 91 tiles; for 30 tiles the grid is 7 by 5,
            // 35 cells.
            Assert.Equal(13, TileInfo.MaxTilesPerRow);
            Assert.Equal(7, TileInfo.MaxTilesPerColumn);
            Assert.Equal(91, TileInfo.GetMaxTileCount());
            Assert.Equal(7, TileInfo.GetNumberOfTilesPerRow(30));
            Assert.Equal(5, TileInfo.GetNumberOfTilesPerColumn(30));
            Assert.False(new TileInfo().Tablet);
        }

        [Fact]
        public void LabelAndIdentity_TakeTheFirstSourceAndTheCompanyKeys()
        {
            // Label sources are tried in order: title, then name unless it starts with user_, then
            // description, then the Assembly file name, then the host of the browser address or of
            // the contained browser's URL.
            TileInfo tile = new TileInfo { Title = "Title", TileName = "Name", Description = "Caption" };
            Assert.Equal("Title", tile.TileLabel);
            tile.Title = null;
            Assert.Equal("Name", tile.TileLabel);
            tile.TileName = "user_name";
            Assert.Equal("Caption", tile.TileLabel);
            tile.Description = null;
            tile.Assembly = Path.Combine("tools", "app.exe");
            Assert.Equal("app.exe", tile.TileLabel);
            tile.SpecialLauncherType = SpecialLauncherTile.Browser;
            tile.Parameters = "https://news.example.com/today";
            Assert.Equal("news.example.com", tile.TileLabel);
            tile.SpecialLauncherType = SpecialLauncherTile.ContainedBrowser;
            tile.ContainedBrowser = new ContainedBrowserSettings("https://mail.example.com/");
            Assert.Equal("mail.example.com", tile.TileLabel);
            tile.Type = TileType.Toggle;
            tile.Description = "Toggle caption";
            Assert.Equal("Toggle caption", tile.TileLabel);

            TileInfo unnamed = new TileInfo { XmlFileName = Path.Combine("x", "mine.xml") };
            // With no company a tile counts as user-created, and its key uses $user and the XML
            // file name.
            Assert.True(unnamed.IsUserCreatedTile);
            Assert.Equal(@"Add-ons\$user\mine.xml", unnamed.TileRegistryKey);
            TileInfo acme = new TileInfo { Company = "Acme", TileName = "Lock", BackgroundColor = "blue", Order = 3, Workspace = 2 };
            Assert.False(acme.IsUserCreatedTile);
            Assert.Equal(@"Add-ons\Acme", acme.CompanyRegistryKey);
            Assert.Equal(@"Add-ons\Acme\Lock", acme.TileRegistryKey);

            // The copy constructor carries over name, order, workspace and colour; copying the
            // unnamed tile fills its name from the XML file name.
            TileInfo copy = new TileInfo(acme);
            Assert.Equal("Lock", copy.TileName);
            Assert.Equal(3, copy.Order);
            Assert.Equal(2, copy.Workspace);
            Assert.True(IsColor(copy.BackgroundImage, Color.Blue));
            Assert.Equal("mine.xml", new TileInfo(unnamed).TileName);
        }

        [Fact]
        public void ContainedBrowser_PicksTheLanguageAndWritesButtonsAsDigits()
        {
            ContainedBrowserSettings settings = new ContainedBrowserSettings("https://any.example/", "https://m.example/");
            // The exact culture en-us beats the neutral EN, which beats the unlabelled URL; FR
            // never applies under en-US.
            settings.Url = new[] { new Url("https://any.example/"), new Url("https://fr.example/") { Lang = "FR" },
                new Url("https://us.example/") { Lang = "en-us" }, new Url("https://en.example/") { Lang = "EN" } };
            Assert.Equal("https://us.example/", settings.LanguageSpecificUrl);
            Assert.Equal("https://m.example/", settings.LanguageSpecificMobileUrl);
            // Both are allowed by default. Window with FullScreenMinusToolbar disallows
            // minimising, and Flyout with NotSupported disallows maximising.
            Assert.True(settings.CanMinimize());
            Assert.True(settings.CanMaximize());
            settings.DefaultMode.Value = ContainedBrowserType.Window;
            settings.AlternateMode.Value = ContainedBrowserType.FullScreenMinusToolbar;
            Assert.False(settings.CanMinimize());
            settings.DefaultMode.Value = ContainedBrowserType.Flyout;
            settings.AlternateMode.Value = ContainedBrowserType.NotSupported;
            Assert.False(settings.CanMaximize());

            settings.BackButton = false;
            TileInfo tile = TileLoader.BuildTileInfoFromFileName("https://any.example/", SpecialLauncherTile.ContainedBrowser, 0);
            tile.ContainedBrowser = settings;
            SimpleTapXmlPackage.StoreXmlInfo(tile);

            string text = File.ReadAllText(tile.XmlFileName);
            // Button flags are written as 0 or 1, and on reload the buttons, mode and chosen URL
            // come back as set.
            Assert.Contains("<BackButton>0</BackButton>", text);
            Assert.Contains("<CloseButton>1</CloseButton>", text);
            ContainedBrowserSettings loaded = new SimpleTapXmlPackage(tile.XmlFileName).Tiles[0].ContainedBrowser;
            Assert.False(loaded.BackButton);
            Assert.True(loaded.ForwardButton);
            Assert.Equal(ContainedBrowserType.Flyout, loaded.DefaultMode.Value);
            Assert.Equal("https://us.example/", loaded.LanguageSpecificUrl);
        }

        [Fact]
        public void VersionCheck_SkipsNewerPackagesUnlessIgnored()
        {
            Assert.Equal(new Version(2, 0), TileLoader.SimpleTapVersion);
            Assert.Equal(new Version(2, 0), RegistryFuncs.InstalledSimpleTapVersion);
            // Only a version strictly newer than the installed 2.0 counts as newer.
            Assert.True(TileLoader.isXmlVersionNewerThanInstalledVersion(new Version(3, 0)));
            Assert.False(TileLoader.isXmlVersionNewerThanInstalledVersion(new Version(2, 0)));
            Assert.False(TileLoader.isXmlVersionNewerThanInstalledVersion(new Version(1, 9)));

            // IgnoreTileVersion is read from the user settings each time tiles load, so switching
            // it between loads takes effect at once.
            SetUserValue("Settings", "IgnoreTileVersion", 1);
            Assert.Contains("Future", LoadTiles().Select(t => t.TileName));
            Assert.True(TileLoader.IgnoreTileVersion);

            SetUserValue("Settings", "IgnoreTileVersion", 0);
            Assert.DoesNotContain("Future", LoadTiles().Select(t => t.TileName));
            Assert.False(TileLoader.IgnoreTileVersion);
        }
    }
}
