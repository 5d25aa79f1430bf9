/*
 * Shared test setup. It redirects the library's program, per-user and all-users folders into one
 * temporary tree through environment variables, and records an installed version in the machine
 * registry. It also writes the program-folder packages every test reads, while helpers build
 * package, tile and theme XML as strings and write files and images. All test classes join one
 * xUnit collection so a single fixture serves them; each test clears the user-side folders and
 * user registry keys first, and LogCapture lets a test read what the library traced.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evritra.SimpleTap.AddonInfo.Tests
{
    /// <summary>
    /// Lays out the program's, the user's and all users' folders once per process (the program
    /// folder is scanned only once), and the installed version 2.0 in HKLM. The test command points
    /// HOME and MONO_REGISTRY_PATH, where Mono keeps the registry, at fresh folders.
    /// </summary>
    public sealed class AddonFixture : IDisposable
    {
        /// <summary>
        /// A new GUID per fixture keeps runs from seeing each other's files; every path below hangs
        /// off it and matches the environment variables set in the constructor.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "addoninfo-tests-" + Guid.NewGuid().ToString("N"));
        public string ProgramXml => Path.Combine(Root, "pf", "Evritra", "SimpleTap", "XML");
        public string UserXml => Path.Combine(Root, "appdata", "Evritra", "SimpleTap", "XML");
        public string User12 => Path.Combine(Root, "appdata", "Evritra", "SimpleTap", "1.2");
        public string AllUsersXml => Path.Combine(Root, "programdata", "Evritra", "SimpleTap", "XML");
        public string TilesXml => Path.Combine(ProgramXml, "Acme", "Tiles", "tiles.xml");
        public string ThemesXml => Path.Combine(ProgramXml, "Acme", "Themes", "themes.xml");

        public AddonFixture()
        {
            // These variables must be set before any loader runs, and they stay set for the whole
            // process.
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Root, "pf"));
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, "appdata"));
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Root, "programdata"));
            // Package ReqdVersion values are compared with this installed version; the Future
            // package below needs 3.0 and so is normally skipped.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Evritra\SimpleTap"))
            {
                key.SetValue("Version", "2.0");
            }
            // There are three tiles: one with its own title and position, a browser tile and a
            // toggle. A package-level title follows them, and a tile without a title of its own
            // falls back to it.
            Write(TilesXml, Package("AcmeTiles",
                Tile("Lock", "Launcher", "lock", "<BackColor>teal</BackColor><AltImage>lock</AltImage><DefaultPosition order=\"2\" location=\"Left\" /><LocalInfo><Title>Lock it</Title></LocalInfo>")
                + Tile("Web", "Launcher", "browser", "<Parameters>https://www.example.org/</Parameters>")
                + Tile("Screen", "Toggle", "screenlock", "<ToggleImage>screenlockoff</ToggleImage><ToggleBackColor>orange</ToggleBackColor>")
                + "<LocalInfo><Title>Acme tiles</Title></LocalInfo>"));
            Write(Path.Combine(ProgramXml, "Acme", "Future", "future.xml"), Package("Future", Tile("Future", "Launcher", "lock"), "3.0"));
            // Paris applies only to French and Global to every culture but French, so under en-US
            // only Default, Dark and Global load.
            Write(ThemesXml, Package("AcmeThemes",
                Theme("Dark", "DarkTheme", "") + Theme("Default", "DefaultTheme", "")
                + Theme("Paris", "ParisTheme", "<Cultures>fr</Cultures>") + Theme("Global", "GlobalTheme", "<Cultures>*, NOT fr</Cultures>")));
            // This package sits directly in the XML folder rather than in a subfolder; the tile
            // list test expects its tile not to appear.
            Write(Path.Combine(ProgramXml, "toplevel.xml"), Package("TopLevel", Tile("Top", "Launcher", "lock")));
        }

        /// <summary>
        /// The default ReqdVersion equals the installed version, so such packages load; every
        /// package shares the same author, version 1.5 and one ID.
        /// </summary>
        public static string Package(string name, string body, string reqdVersion = "2.0") =>
            $"<Package ReqdVersion=\"{reqdVersion}\"><Name>{name}</Name><Author><Company>Acme</Company><Copyright>(c) Acme</Copyright></Author>"
            + $"<Version>1.5</Version><ID>0b9d6b43-51a8-4d6e-9f55-6f7c1e2a3b4c</ID>{body}</Package>";

        public static string Tile(string name, string type, string assembly, string rest = "") =>
            $"<Tile><Name>{name}</Name><Type>{type}</Type><Assembly>{assembly}</Assembly>{rest}</Tile>";

        public static string Theme(string name, string assembly, string rest) =>
            $"<Theme><Name>{name}</Name><Assembly>{assembly}</Assembly><LocalInfo><Title>{name} title</Title></LocalInfo>{rest}</Theme>";

        public static string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public static string WriteImage(string path, int width, int height)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                bitmap.Save(path);
            }
            return path;
        }

        /// <summary>
        /// Empties the user's and all users' folders and the user's registry settings.
        /// </summary>
        public void Reset()
        {
            // Only the user-side folders are wiped and recreated; the program folder and the
            // machine registry key written once in the constructor survive.
            foreach (string folder in new[] { "appdata", "programdata" })
            {
                string path = Path.Combine(Root, folder);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                Directory.CreateDirectory(path);
            }
            // Passing false means no error when the key is already gone, as on the first test.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Evritra", false);
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// With one collection there is one fixture for all test classes. Parallel runs are disabled,
    /// so the process-wide environment, registry and Trace listeners are never touched by two tests
    /// at once.
    /// </summary>
    [CollectionDefinition("AddonInfo")]
    public class AddonCollection : ICollectionFixture<AddonFixture>
    {
    }

    [Collection("AddonInfo")]
    public abstract class AddonTestBase
    {
        protected readonly AddonFixture Fixture;

        protected AddonTestBase(AddonFixture fixture)
        {
            Fixture = fixture;
            // xUnit builds a new test class instance for each test, so every test starts with
            // empty user folders and no user settings.
            fixture.Reset();
        }

        protected static void SetUserValue(string subKey, string name, object value)
        {
            // CreateSubKey makes the whole path if needed; an int value is stored as a DWORD and a
            // string as a string value.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Evritra\SimpleTap\" + subKey))
            {
                key.SetValue(name, value);
            }
        }
    }

    /// <summary>
    /// Collects what the library writes through Trace while it is alive.
    /// </summary>
    public sealed class LogCapture : IDisposable
    {
        private readonly StringWriter text = new StringWriter();
        private readonly TextWriterTraceListener listener;

        public LogCapture()
        {
            listener = new TextWriterTraceListener(text);
            Trace.Listeners.Add(listener);
        }

        public override string ToString()
        {
            // Flushing first makes anything still buffered in the listener part of the returned
            // text.
            listener.Flush();
            return text.ToString();
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(listener);
        }
    }
}
