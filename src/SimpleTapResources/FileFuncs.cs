using System;
using System.Drawing;
using System.IO;
using System.Text;
using Evritra.SimpleTap.AddonInfo;
using Evritra.TVT.Core.Logging;

namespace Evritra.SimpleTapResources
{
    // ---------------- class FileFuncs - Add-on folders and file helpers
    public static class FileFuncs
    {
        private const string PROGRAM_FILES = "ProgramFiles";
        private const string APP_DATA = "APPDATA";
        private const string PROGRAM_DATA = "ProgramData";
        private const string XML_FOLDER = "XML";
        private const string VER1_2_FOLDER = "1.2";

        /// <summary>
        /// Characters that Windows forbids in a file name; control characters are removed too.
        /// </summary>
        private const string ILLEGAL_FILENAME_CHARACTERS = "\\/:*?\"<>|";

        // ------------- getSimpleTapEvritraXmlFilesPath - Packages shipped with the program
        /// <summary>
        /// &lt;ProgramFiles&gt;\Evritra\SimpleTap\XML; false, and path null, when ProgramFiles is unset.
        /// </summary>
        public static bool getSimpleTapEvritraXmlFilesPath(out string path)
        {
            path = null;
            return getSimpleTapFolder(PROGRAM_FILES, XML_FOLDER, ref path);
        }

        // ------------- getSimpleTapUserXmlFilesPath - The user's tiles
        /// <summary>
        /// &lt;APPDATA&gt;\Evritra\SimpleTap\XML, created when missing so that a user tile can be
        /// saved into it.
        /// </summary>
        public static bool getSimpleTapUserXmlFilesPath(ref string path)
        {
            bool fReturnValue = false;
            string strPath = null;
            if (getSimpleTapFolder(APP_DATA, XML_FOLDER, ref strPath))
            {
                try
                {
                    Directory.CreateDirectory(strPath);
                    path = strPath;
                    fReturnValue = true;
                }
                catch (Exception exception)
                {
                    CLog.writeException("could not create '" + strPath + "'", TilesLogInfo.methodName(), exception);
                }
            }
            return fReturnValue;
        }

        // ------------- getSimpleTapAllUsersXmlFilesPath - Tiles for all users
        public static bool getSimpleTapAllUsersXmlFilesPath(ref string path)
        {
            return getSimpleTapFolder(PROGRAM_DATA, XML_FOLDER, ref path);
        }

        // ------------- getSimpleTapVer1_2XmlFilesPath - Tiles kept by the 1.2 release
        public static bool getSimpleTapVer1_2XmlFilesPath(ref string path)
        {
            return getSimpleTapFolder(APP_DATA, VER1_2_FOLDER, ref path);
        }

        // ------------- getSimpleTapFolder - Folder under a base folder's Evritra\SimpleTap
        /// <summary>
        /// Joins the folder that the environment variable names with Evritra\SimpleTap\folder.
        /// Returns false, and leaves path as it was, when the variable is unset or empty.
        /// </summary>
        private static bool getSimpleTapFolder(string variable, string folder, ref string path)
        {
            bool fReturnValue = false;
            string strBase = Environment.GetEnvironmentVariable(variable);
            if (!string.IsNullOrEmpty(strBase))
            {
                path = Path.Combine(strBase, "Evritra", "SimpleTap", folder);
                fReturnValue = true;
            }
            else
            {
                CLog.writeError("environment variable " + variable + " is not set", TilesLogInfo.methodName());
            }
            return fReturnValue;
        }

        // ------------- safeExpandEnvironmentVariables - Expands %NAME% variables
        /// <summary>
        /// Returns null or empty input as it came, and the input itself when expanding fails.
        /// </summary>
        public static string safeExpandEnvironmentVariables(string s)
        {
            string result = s;
            if (!string.IsNullOrEmpty(s))
            {
                try
                {
                    result = Environment.ExpandEnvironmentVariables(s);
                }
                catch (Exception exception)
                {
                    CLog.writeException("could not expand '" + s + "'", TilesLogInfo.methodName(), exception);
                }
            }
            return result;
        }

        // ------------- removeIllegalFilenameCharacters - File name from a URL
        /// <summary>
        /// The URL's text without the characters that a Windows file name cannot hold, the same on
        /// every system: https://www.example.com/news gives httpswww.example.comnews.
        /// </summary>
        public static string removeIllegalFilenameCharacters(Uri uri)
        {
            StringBuilder name = new StringBuilder();
            foreach (char c in uri.ToString())
            {
                if (!char.IsControl(c) && ILLEGAL_FILENAME_CHARACTERS.IndexOf(c) < 0)
                {
                    name.Append(c);
                }
            }
            return name.ToString();
        }

        // ------------- getFileAssociatedIcon - The file's icon as an image
        /// <summary>
        /// The icon that the system associates with the file, as a bitmap; null when the file is
        /// missing or has no icon.
        /// </summary>
        public static Image getFileAssociatedIcon(string file)
        {
            Image image = null;
            try
            {
                if (File.Exists(file))
                {
                    using (Icon icon = Icon.ExtractAssociatedIcon(file))
                    {
                        image = icon.ToBitmap();
                    }
                }
                else
                {
                    CLog.writeError("file '" + file + "' does not exist", TilesLogInfo.methodName());
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return image;
        }
    }
}
