/*
 * Builds tile descriptions (TileInfo) from XML tile packages and from single files or URLs,
 * resolves each tile's picture, and applies per-tile overrides stored under the current user's
 * registry hive. The constructor keeps the caller's ArrayList and calls loadTiles, which feeds
 * every XML file it finds to getTileData; that method runs parseXml, then initTileInfo
 * (background, setTileInfoImage, then setTileAltImage), then loadTileRegistryData, and appends
 * each tile that passed initTileInfo to the shared list. Relative file names in a package are
 * resolved by getValidFilePath against the folder of the XML file the tile came from, so
 * XmlFileName must be set before a tile is initialised. Nearly every method catches its own
 * exceptions, logs them and returns false or null instead of throwing.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.ObjectModel;
using Evritra.TVT.Core.Logging;
using System.IO;
using System.Security.Permissions;
using System.Globalization;
using Evritra.SimpleTapResources;
using Microsoft.Win32;
using System.Reflection;


namespace Evritra.SimpleTap.AddonInfo
{
    /// <summary>
    /// Loading happens only in the constructor; the single instance field is the list tiles are
    /// appended to, while the helpers are static and can also be called on their own, for example
    /// to make a launcher tile from a file path.
    /// </summary>
    public class TileLoader : SimpleTapLoader
    {
        /// <summary>
        /// Keywords that can stand in a tile's Assembly or AltImage instead of a file path;
        /// setTileInfoImage compares Assembly against them case-sensitively, while setTileAltImage
        /// ignores case.
        /// </summary>
        private const string SUSPEND = "suspend";
        private const string LOCK    = "lock";
        private const string BROWSER = "browser";
        /// <summary>
        /// Public because callers pick the contained-browser launcher by this value;
        /// BuildTileInfoFromFileName writes it into Assembly.
        /// </summary>
        public  const string CONTAINEDBROWSER = "containedbrowser";
        public const string USER = "user_";
        public const string DLL_EXTENSION = ".dll";
        public const string XML_EXTENSION = ".xml";
        public const string BMP_EXTENSION = ".bmp";
        /// <summary>
        /// getTileType upper-cases the input with ToUpperInvariant before the switch, so this and
        /// the other type names below must stay all upper case to match.
        /// </summary>
        public const string LAUNCHER = "LAUNCHER";

        private const string TOGGLE         = "TOGGLE";
        private const string SLIDER         = "SLIDER";
        private const string PLUGIN         = "PLUGIN";

        /// <summary>
        /// AltImage keywords; setTileAltImage maps each one, ignoring case, to a built-in resource
        /// image when no file of that name can be found.
        /// </summary>
        private const string BRIGHTNESS     = "brightness";
        private const string VOLUME         = "volume";
        private const string VOLUME_MUTE    = "volumemute";
        private const string MIC_MUTE       = "microphonemute";
        private const string WIRELESS_RADIO = "wirelessradio";
        private const string THINK_LIGHT    = "thinklight";
        private const string WEB_CAM_DISABLED= "webcamdisabled";
        private const string WEB_CAM        = "webcam";

        /// <summary>
        /// Keywords for the second state of a toggle tile, matched case-insensitively by
        /// getToggleImage after a file lookup fails.
        /// </summary>
        private const string VOLUME_MUTE_OFF    = "volumemuteoff";
        private const string MIC_MUTE_OFF       = "microphonemuteoff";
        private const string WIRELESS_RADIO_OFF = "wirelessradiooff";
        private const string THINK_LIGHT_OFF    = "thinklightoff";
        private const string WEB_CAM_DISABLED_OFF= "webcamdisabledoff";
        private const string SCREEN_LOCK = "screenlock";
        private const string SCREEN_LOCK_OFF = "screenlockoff";

        public const string strEvritra   = "Evritra";
        private const string THIRDPARTY = "THIRDPARTY";
        public const string m_strWebcamThirdPartyClassName = "WebcamApi.CameraClass";

        /// <summary>
        /// Static, so it holds the value read by the most recently constructed loader; it is false
        /// until a constructor has run with a non-null list.
        /// </summary>
        public static bool IgnoreTileVersion { get; private set; }

        /// <summary>
        /// The caller's list itself, not a copy; tiles are appended to its end in load order. It
        /// stays null when the constructor got null, and loadTiles is then never run.
        /// </summary>
        ArrayList m_evritraTileArray;
        /// <summary>
        /// Builds the base launcher tile, then overwrites its image, description, alt image and
        /// color with the given values; imgTile replaces the icon the base overload took from the
        /// file, even when imgTile is null. setTileBackgroundColor runs again because the base
        /// overload already applied the default "black".
        /// </summary>
        static public TileInfo BuildTileInfoFromFileName(String strFile, SpecialLauncherTile specialType, int iWorkspace, Image imgTile, String strDescription, String strAltImage, String strBackgroundColor)
        {
            TileInfo tile = BuildTileInfoFromFileName(strFile, specialType, iWorkspace);
            if (tile != null)
            {
                tile.Image                   = imgTile;
                tile.Description             = strDescription;
                tile.AltImage                = strAltImage;
                tile.BackgroundColor         = strBackgroundColor;
                tile.setTileBackgroundColor();
            }
            else
            {
                CLog.writeError("tileinfo is null", TilesLogInfo.methodName());
            }
            return tile;
        }

        /// <summary>
        /// Returns null only when the path is empty after expansion; a path to a missing file
        /// merely logs a warning and still yields a tile, since the file may appear later.
        /// </summary>
        static public TileInfo BuildTileInfoFromFileName(String strFile, SpecialLauncherTile specialType, int iWorkspace)
        {
            TileInfo tile = null;
            // Expansion comes first so the existence check, Path parsing and the stored Assembly
            // all see the real path rather than %VAR% text.
            strFile = FileFuncs.safeExpandEnvironmentVariables(strFile);
            if (!string.IsNullOrEmpty(strFile))
            {
                // Browser tiles carry a URL in strFile, so checking for a file would always warn.
                if ((SpecialLauncherTile.Browser != specialType) && (SpecialLauncherTile.ContainedBrowser != specialType))
                {
                    if (!File.Exists(strFile))
                    {
                        CLog.writeWarning("File '" + strFile + "' does not exist", TilesLogInfo.methodName());
                    }
                }
                tile                         = new TileInfo();
                tile.Type                    = TileType.Launcher;
                tile.SpecialLauncherType     = specialType;
                String strName = "";
                if (SpecialLauncherTile.Browser == specialType)
                {
                    tile.Assembly                = BROWSER;
                    tile.Parameters              = strFile;
                    try
                    {
                        // new Uri throws for relative or malformed text; the catch leaves strName
                        // as "" so the tile is still built, with XmlFileName reduced to the
                        // directory part plus ".xml".
                        strName = FileFuncs.removeIllegalFilenameCharacters(new Uri(strFile));
                    }
                    catch (Exception exception)
                    {
                        Logging.LogShortException(exception);
                    }
                }
                else if (SpecialLauncherTile.ContainedBrowser == specialType)
                {
                    tile.Assembly = CONTAINEDBROWSER;
                    tile.Parameters = strFile;
                    try
                    {
                        strName = FileFuncs.removeIllegalFilenameCharacters(new Uri(strFile));
                    }
                    catch (Exception exception)
                    {
                        Logging.LogShortException(exception);
                    }
                }
                else
                {
                    // For ordinary files the path itself is the launch target, and its
                    // shell-associated icon becomes the tile image.
                    tile.Assembly            = strFile;
                    tile.Image               = FileFuncs.getFileAssociatedIcon(strFile);
                    strName = Path.GetFileName(strFile);
                }
                // Path.GetDirectoryName returns null for a root such as "C:\", and Path.Combine
                // would throw on null, hence the empty-string fallback.
                string strDir = (Path.GetDirectoryName(strFile) ?? string.Empty);
                strDir = Path.Combine(strDir, strName);
                // Example: "C:\Tools\app.exe" gives XmlFileName "C:\Tools\app.exe.xml". The file
                // need not exist; it gives getValidFilePath a folder to resolve relative names
                // against later.
                tile.XmlFileName = strDir + XML_EXTENSION;
                tile.BackgroundColor         = "black";
                tile.BackgroundImage         = ImageResources.black;
                tile.Workspace               = iWorkspace;
                // Every call makes a new Guid, so building a tile twice from the same file gives
                // two distinct tiles.
                tile.TileVersion             = new Version("1.0");
                tile.ID                      = Guid.NewGuid();
            }
            else
            {
                CLog.writeError("file is null", TilesLogInfo.methodName());
            }
            return tile;
        }

        /// <summary>
        /// Tries the expanded name as given (absolute, or relative to the process working
        /// directory), then relative to the XML file's folder. strFileOut is written only on
        /// success, so a caller may pass the same variable as input and output and keep its
        /// expanded value when the lookup fails; setTileAltImage and getToggleImage rely on that to
        /// fall back to keyword matching.
        /// </summary>
        public static bool getValidFilePath(string strXmlFile, string strFileIn, ref string strFileOut)
        {
            bool bRtn = false;
            try
            {
                strFileIn = FileFuncs.safeExpandEnvironmentVariables(strFileIn);
                if (!string.IsNullOrEmpty(strFileIn))
                {
                    if (File.Exists(strFileIn))
                    {
                        strFileOut      = strFileIn;
                        bRtn            = true;
                    }
                    else if (!string.IsNullOrEmpty(strXmlFile))
                    {
                        // Path.GetDirectoryName can throw on malformed paths; that lands in the
                        // catch below and the method returns false.
                        string strDir = Path.GetDirectoryName(strXmlFile);
                        if (!string.IsNullOrEmpty(strDir))
                        {
                            // If strFileIn is already absolute, Path.Combine returns it unchanged,
                            // so this second try only helps relative names.
                            string strTemp = Path.Combine(strDir, strFileIn);
                            if (File.Exists(strTemp))
                            {
                                strFileOut                 = strTemp;
                                bRtn                       = true;
                            }
                        }
                        else
                        {
                            CLog.writeError("strDir is invalid", TilesLogInfo.methodName());
                        }
                    }
                    else
                    {
                        CLog.writeError("Invalid XmlFileName", TilesLogInfo.methodName());
                    }
                }
                else
                {
                    CLog.writeError("Invalid strFileIn", TilesLogInfo.methodName());
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return bRtn;
        }

        /// <summary>
        /// Returns a new bitmap the caller owns, or null when the path is empty, missing or
        /// unreadable. Each side is clamped on its own to 50..100 pixels and the image is
        /// stretched, so aspect ratio is not kept: a 200x30 file becomes 100x50.
        /// </summary>
        public static Bitmap GetBitmapForFile(string altImagePath)
        {
            Bitmap rtnBitmap = null;

            try
            {
                //Load the altImage iff it exists
                //Do not care about the tile type for this code.
                if ((!string.IsNullOrEmpty(altImagePath)) &&
                    (File.Exists(altImagePath)))
                {
                    //Load up the image; it is disposed after drawing, so the returned bitmap
                    //does not depend on the file.
                    using (Bitmap altBitmap = (Bitmap)Bitmap.FromFile(altImagePath))
                    {
                        // The source is wrapped in using and disposed once drawn, so the file is
                        // not held open by the returned bitmap.
                        int newWidth = getValidBitmapWidth(altBitmap.Width);
                        int newHeight = getValidBitmapHeight(altBitmap.Height);

                        Bitmap newBitmap = new Bitmap(newWidth, newHeight);
                        using (Graphics g = Graphics.FromImage(newBitmap))
                        {
                            if (null != g)
                            {
                                // Stretches the whole source into the clamped size; nothing is
                                // cropped.
                                g.DrawImage(altBitmap, 0, 0, newWidth, newHeight);
                                rtnBitmap = newBitmap;
                            }
                            else
                            {
                                CLog.writeError("graphics object is null", TilesLogInfo.methodName());
                            }
                        }
                    }
                }
                else
                {
                    CLog.writeError("Invalid AltImagePath", TilesLogInfo.methodName());
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return rtnBitmap;
        }

        /// <summary>
        /// Only the contents of TileInfo change, not the reference. The guard checks the tile's
        /// AltImage but the picture is loaded from altImagePath, which setTileAltImage passes as
        /// the already resolved full path; on any failure the tile keeps its current Image.
        /// </summary>
        static void setBitmap(string altImagePath, ref TileInfo TileInfo)
        {
            try
            {
                if (null != TileInfo)
                {
                    if (!string.IsNullOrEmpty(TileInfo.AltImage))
                    {
                        Bitmap AltBitmap = GetBitmapForFile(altImagePath);
                        if (null != AltBitmap)
                        {
                            TileInfo.Image = AltBitmap;
                        }
                        else
                        {
                            CLog.writeError("graphics object is null", TilesLogInfo.methodName());
                        }
                    }
                    else
                    {
                        CLog.writeError("Invalid AltImagePath", TilesLogInfo.methodName());
                    }
                }
                else
                {
                    CLog.writeError("TileInfo is null", TilesLogInfo.methodName());
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
        }


        /// <summary>
        /// Clamps to the range 50..100 inclusive: 30 gives 50, 75 stays 75, 400 gives 100.
        /// </summary>
        private static int getValidBitmapWidth(int iWidth)
        {
            int rtn = iWidth;
            try
            {
                if (iWidth < 50)
                {
                    rtn = 50;
                }
                else if (iWidth > 100)
                {
                    rtn = 100;
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return rtn;
        }
        /// <summary>
        /// Same clamping rule as getValidBitmapWidth, applied to the height.
        /// </summary>
        private static int getValidBitmapHeight(int iHeight)
        {
            int rtn = iHeight;
            try
            {
                if (iHeight < 50)
                {
                    rtn = 50;
                }
                else if (iHeight > 100)
                {
                    rtn = 100;
                }            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return rtn;
        }

        /// <summary>
        /// Runs after setTileInfoImage, so an AltImage replaces the icon chosen there. An empty
        /// AltImage changes nothing. A file is looked for first (as given, then next to the XML),
        /// and only if none exists is the text treated as a keyword, so a file literally named
        /// "volume" beside the XML wins over the built-in image.
        /// </summary>
        static void setTileAltImage(ref TileInfo TileInfo)
        { 
            try
            {
                if (null != TileInfo)
                {
                    //Load the altImage iff it exists
                    //Do not care about the tile type for this code.
                    string altImagePath = TileInfo.AltImage;
                    if (!string.IsNullOrEmpty(altImagePath))
                    {
                        altImagePath = FileFuncs.safeExpandEnvironmentVariables(altImagePath);
                        // altImagePath is both input and output: on success it becomes the full
                        // path, on failure it keeps the expanded text used in the keyword checks
                        // below.
                        if (getValidFilePath(TileInfo.XmlFileName, altImagePath, ref altImagePath))
                        {
                            setBitmap(altImagePath, ref TileInfo);
                        }
                        else if (!string.IsNullOrEmpty(altImagePath))
                        {
                            // Keyword matching here ignores case, so "LOCK" and "lock" both select
                            // the lock resource.
                            if (string.Equals(altImagePath, LOCK, StringComparison.OrdinalIgnoreCase))
                            {
                                TileInfo.Image = ImageResources.Lock;
                            }
                            else if (string.Equals(altImagePath, SUSPEND, StringComparison.OrdinalIgnoreCase))
                            {
                                TileInfo.Image = ImageResources.Sleep;
                            }
                            else if (string.Equals(altImagePath, BRIGHTNESS, StringComparison.OrdinalIgnoreCase))
                            {
                                TileInfo.Image = ImageResources.Brightness;
                            }
                            else if (string.Equals(altImagePath, VOLUME, StringComparison.OrdinalIgnoreCase))
                            {
                                TileInfo.Image = ImageResources.Volume;
                            }
                            else if (string.Equals(altImagePath, VOLUME_MUTE, StringComparison.OrdinalIgnoreCase))
                            {
                                TileInfo.Image = ImageResources.MuteOn;
                            }
                            else if (string.Equals(altImagePath, MIC_MUTE, StringComparison.OrdinalIgnoreCase))
                            {
                                TileInfo.Image = ImageResources.MicMuteOn;
                            }
                            else if (string.Equals(altImagePath, WIRELESS_RADIO, StringComparison.OrdinalIgnoreCase))
                            {
                                TileInfo.Image = ImageResources.WirelessOn;
                            }
                            else if (string.Equals(altImagePath, THINK_LIGHT, StringComparison.OrdinalIgnoreCase))
                            {
                                TileInfo.Image = ImageResources.ThinkLightOn;
                            }
                            else if (string.Equals(altImagePath, WEB_CAM_DISABLED, StringComparison.OrdinalIgnoreCase))
                            {
                                TileInfo.Image = ImageResources.CameraBlockOn;
                            }
                            else if (string.Equals(altImagePath, WEB_CAM, StringComparison.OrdinalIgnoreCase))
                            {
                                TileInfo.Image = ImageResources.CameraSettings;
                            }
                            else if (string.Equals(altImagePath, SCREEN_LOCK, StringComparison.OrdinalIgnoreCase))
                            {
                                TileInfo.Image = ImageResources.ScreenLockOn;
                            }
                            else
                            {
                                // An unknown keyword only logs; the tile keeps whatever image
                                // setTileInfoImage gave it.
                                CLog.writeWarning("unrecognized altImage: " + altImagePath + ": " + (TileInfo.TileName ?? ""), TilesLogInfo.methodName());
                            }
                        }
                        else
                        {
                            CLog.writeWarning("invalid altImage: " + (TileInfo.TileName ?? ""), TilesLogInfo.methodName());
                        }
                    }
                }
                else
                {
                    CLog.writeError("TileInfo is null", TilesLogInfo.methodName());
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
        }

        /// <summary>
        /// Checks that a tile's Assembly points at something usable for its type and returns false
        /// to make getTileData drop the tile. The expanded Assembly is written back first. For
        /// launchers a real file wins over the keywords, and only real files get an icon drawn;
        /// bValid marks keyword launchers so they skip icon extraction.
        /// </summary>
        static bool setTileInfoImage(ref TileInfo TileInfo)
        {
            Boolean bRtn = false;
            try
            {
                if (null != TileInfo)
                {
                    if (!string.IsNullOrEmpty(TileInfo.Assembly))
                    {
                        TileInfo.Assembly = FileFuncs.safeExpandEnvironmentVariables(TileInfo.Assembly);
                        bool bValid = false;
                        if (TileType.Launcher == TileInfo.Type)
                        {
                            String strTemp = "";
                            // On success Assembly is replaced by the full resolved path, so later
                            // launching no longer depends on the XML folder.
                            if (getValidFilePath(TileInfo.XmlFileName, TileInfo.Assembly, ref strTemp))
                            {
                                TileInfo.Assembly = strTemp;
                                bRtn = true;
                            }
                            else if (SUSPEND == TileInfo.Assembly)
                            {
                                TileInfo.SpecialLauncherType = SpecialLauncherTile.Suspend;
                                bValid = bRtn = true;
                            }
                            else if (LOCK == TileInfo.Assembly)
                            {
                                TileInfo.SpecialLauncherType = SpecialLauncherTile.Lock;
                                bValid = bRtn = true;
                            }
                            else if (BROWSER == TileInfo.Assembly)
                            {
                                TileInfo.SpecialLauncherType = SpecialLauncherTile.Browser;
                                bValid = bRtn = true;
                            }
                            else if (CONTAINEDBROWSER == TileInfo.Assembly)
                            {
                                TileInfo.SpecialLauncherType = SpecialLauncherTile.ContainedBrowser;
                                bValid = bRtn = true;
                            }
                            else
                            {
                                CLog.writeWarning("setTileInfoImage - unknown path: " + TileInfo.Assembly, TilesLogInfo.methodName());
                            }
                            // Reached only for launchers whose Assembly resolved to an existing
                            // file.
                            if (bRtn && !bValid)
                            {
                                // imgBack is not disposed here because it becomes the tile's
                                // image. If icon extraction throws, the outer catch logs it and
                                // the method still returns true, leaving the tile without an icon.
                                Bitmap imgBack      = new Bitmap(50, 50);
                                using (Icon Ico = Icon.ExtractAssociatedIcon(TileInfo.Assembly))
                                using (Bitmap imgGlyph = Ico.ToBitmap())
                                using (Graphics g = Graphics.FromImage(imgBack))
                                {
                                    if (null != g)
                                    {
                                        g.DrawImage(imgGlyph, 
                                            0, 
                                            0, 
                                            50,
                                            50);
                                        TileInfo.Image = imgBack;
                                    }
                                    else
                                    {
                                        CLog.writeError("graphics object is null", TilesLogInfo.methodName());
                                    }
                                }
                            }
                        }
                        else if (TileType.ThirdParty == TileInfo.Type)
                        {
                            // For third-party tiles Assembly names the DLL without extension:
                            // "Foo" is checked as "Foo.dll", first as given and then beside the
                            // XML. Only the check uses the extended name; Assembly is left as it
                            // was.
                            String strTemp = TileInfo.Assembly + DLL_EXTENSION;
                            if (getValidFilePath(TileInfo.XmlFileName, strTemp, ref strTemp))
                            {
                                bRtn = true;
                            }
                            else
                            {
                                CLog.writeError("could not find 3rd-party DLL - " + strTemp, TilesLogInfo.methodName());
                            }
                        }
                        else if (TileType.Plugin == TileInfo.Type)
                        {
                            // Plugin tiles store the DLL name with its extension; the resolved
                            // path goes into strTemp and Assembly keeps its original value.
                            String strTemp = "";
                            if (getValidFilePath(TileInfo.XmlFileName, TileInfo.Assembly, ref strTemp))
                            {
                                bRtn = true;
                            }
                            else
                            {
                                CLog.writeError("could not find 3rd-party DLL - " + TileInfo.Assembly, TilesLogInfo.methodName());
                            }
                        }
                        else if (TileType.Toggle == TileInfo.Type)
                        {
                            // Toggle tiles are always accepted; only the screen-lock keyword,
                            // compared case-sensitively, sets a special type.
                            if (SCREEN_LOCK == TileInfo.Assembly)
                            {
                                TileInfo.SpecialLauncherType = SpecialLauncherTile.ScreenLock;
                                bValid = true;
                            }
                            bRtn = true;
                        }
                        else
                        {
                            // Slider, Unknown and any other type are accepted without checking
                            // Assembly.
                            bRtn = true;
                        }
                    }
                    else
                    {
                        // An empty Assembly leaves bRtn false, so the tile is not loaded.
                        CLog.writeWarning("TileInfo.Assembly is invalid", TilesLogInfo.methodName(), 0L, null, new StackTrace(new StackFrame()));
                    }
                }
                else 
                {
                    CLog.writeError("TileInfo is null", TilesLogInfo.methodName());
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return bRtn;
        }
        /// <summary>
        /// Matching ignores case because the input is upper-cased invariantly: "toggle" becomes
        /// "TOGGLE" and yields Toggle. Null or empty input returns Unknown without logging; any
        /// other unmatched text returns Unknown and logs an error with a stack trace.
        /// </summary>
        public static TileType getTileType(string strType)
        {
            TileType rtnTileType = TileType.Unknown;
            try
            {
                if (!string.IsNullOrEmpty(strType))
                {
                    switch (strType.ToUpperInvariant())
                    {
                        case LAUNCHER:
                            rtnTileType = TileType.Launcher;
                            break;
                        case PLUGIN:
                            rtnTileType = TileType.Plugin;
                            break;
                        case SLIDER:
                            rtnTileType = TileType.Slider;
                            break;
                        case TOGGLE:
                            rtnTileType = TileType.Toggle;
                            break;
                        case THIRDPARTY:
                            rtnTileType = TileType.ThirdParty;
                            break;
                        default:
                            rtnTileType = TileType.Unknown;
                            CLog.writeError("Unknown tile type", TilesLogInfo.methodName(), 0L, null, new StackTrace(new StackFrame()));
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return rtnTileType;
        }

        /// <summary>
        /// Returns the toggle's second-state image: a file, found as given or beside
        /// strXMLFileName, is stretched into a new 100x100 bitmap the caller owns; otherwise one of
        /// the "off" keywords selects a resource. Both arguments must be non-empty, even for
        /// keywords, or the result is null.
        /// </summary>
        public static Image getToggleImage(string strXMLFileName, string strImage)
        {
            Image rtnImage = null;
            try
            {
                if (!string.IsNullOrEmpty(strImage))
                {
                    if (!string.IsNullOrEmpty(strXMLFileName))
                    {
                        string strToggleImagePath = FileFuncs.safeExpandEnvironmentVariables(strImage);
                        if (!string.IsNullOrEmpty(strToggleImagePath))
                        {
                            // The same variable is input and output, so after a failed lookup it
                            // still holds the expanded text compared against the keywords; those
                            // comparisons ignore case.
                            if (getValidFilePath(strXMLFileName, strToggleImagePath, ref strToggleImagePath))
                            {
                                // If loading the file throws, b is never returned and the catch
                                // below leaves the result null.
                                Bitmap b = new Bitmap(100, 100);
                                using (Bitmap bitmap = (Bitmap)Bitmap.FromFile(strToggleImagePath))
                                using (Graphics g = Graphics.FromImage(b))
                                {
                                    if (null != g)
                                    {
                                        g.DrawImage(bitmap, 0, 0, 100, 100);
                                        rtnImage = b;
                                    }
                                    else
                                    {
                                        CLog.writeError("graphics object is null", TilesLogInfo.methodName());
                                    }
                                }
                            }
                            else if (string.Compare(strToggleImagePath, VOLUME_MUTE_OFF, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                rtnImage = ImageResources.MuteOn;
                            }
                            else if (string.Compare(strToggleImagePath, MIC_MUTE_OFF, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                rtnImage = ImageResources.MicMuteOn;
                            }
                            else if (string.Compare(strToggleImagePath, WIRELESS_RADIO_OFF, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                rtnImage = ImageResources.WirelessOff;
                            }
                            else if (string.Compare(strToggleImagePath, THINK_LIGHT_OFF, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                rtnImage = ImageResources.ThinkLightOn;
                            }
                            else if (string.Compare(strToggleImagePath, WEB_CAM_DISABLED_OFF, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                rtnImage = ImageResources.CameraBlockOff;
                            }
                            else if (string.Compare(strToggleImagePath, SCREEN_LOCK_OFF, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                rtnImage = ImageResources.ScreenLockOff;
                            }
                            else
                            {
                                CLog.writeError("unrecognized toggleImagePath: " + strToggleImagePath, TilesLogInfo.methodName());
                            }
                        }
                        else
                        {
                            CLog.writeError("Invalid strToggleImagePath", TilesLogInfo.methodName());
                        }
                    }
                    else
                    {
                        CLog.writeError("Invalid strXmlFileName", TilesLogInfo.methodName());
                    }
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return rtnImage;
        }

        /// <summary>
        /// Like getToggleImage, but without keyword fallbacks: a logo exists only as a file,
        /// stretched to 100x100, otherwise null. An empty strXMLFileName is not rejected up front;
        /// getValidFilePath still tries the path as given.
        /// </summary>
        public static Image getLogoImage(string strXMLFileName, string strImage)
        {
            Image rtnImage = null;
            try
            {
                if (!string.IsNullOrEmpty(strImage))
                {
                    string strLogoImagePath = FileFuncs.safeExpandEnvironmentVariables(strImage);
                    String strRtn = "";
                    if (getValidFilePath(strXMLFileName, strLogoImagePath, ref strRtn))
                    {
                        Bitmap b = new Bitmap(100, 100);
                        using (Bitmap bitmap = (Bitmap)Bitmap.FromFile(strRtn))
                        using (Graphics g = Graphics.FromImage(b))
                        {
                            if (null != g)
                            {
                                g.DrawImage(bitmap, 0, 0, 100, 100);
                                rtnImage = b;
                            }
                            else
                            {
                                CLog.writeError("graphics object is null", TilesLogInfo.methodName());
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return rtnImage;
        }

        /// <summary>
        /// Reads optional per-tile overrides from the current-user hive under a fixed prefix plus
        /// ti.TileRegistryKey. A missing key returns true and the tile keeps its XML values; a key
        /// with no values returns false. getTileData ignores the result, so it only serves other
        /// callers.
        /// </summary>
        private static bool loadTileRegistryData(TileInfo ti)
        {
            bool bRtn = false;
            Microsoft.Win32.RegistryKey key = null;
            if (null != ti)
            {
                try
                {
                    // A null TileRegistryKey concatenates as empty text, so the prefix key itself
                    // would be opened.
                    string TilesKey = "Software\\Evritra\\SimpleTap\\" + ti.TileRegistryKey;
                    key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(TilesKey);
                }
                catch
                {
                    CLog.writeError("could not open tilesKey", TilesLogInfo.methodName());
                }
                try
                {
                    if (null == key)
                    {
                        bRtn = true;
                    }
                    else if (key.ValueCount > 0)
                    {
                        String tmpstr;
                        
                            // Each value sits in its own try so a missing value or one of the
                            // wrong registry type (a string where a DWORD is expected) skips only
                            // that setting; the (int) unboxing succeeds only for DWORD values.
                            int xPos = 0;
                            int yPos = 0;
                            try
                            {
                                object xValue = key.GetValue("PosX");
                                if (null != xValue)
                                {
                                    xPos = (int)xValue;
                                }
                            }
                            catch
                            {

                            }
                            try
                            {
                                object yValue = key.GetValue("PosY");
                                if (null != yValue)
                                {
                                    yPos = (int)yValue;
                                }
                            }
                            catch
                            {

                            }
                            // The position is set whenever the key has any values, with an absent
                            // coordinate taken as 0: a key holding only PosX = 40 gives (40, 0),
                            // and one with neither gives (0, 0).
                            ti.m_InitLocation = new System.Windows.Point(xPos, yPos);

                            try
                            {
                                object joinedValue = key.GetValue("Joined");
                                if (null != joinedValue)
                                {
                                    ti.JoinedGroup = (int)joinedValue;
                                }
                            }
                            catch
                            {

                            }

                            try
                            {
                                object Workspace = key.GetValue("Workspace");
                                if (null != Workspace)
                                {
                                    ti.Workspace = (int)Workspace;
                                }
                            }
                            catch
                            {

                            }

                            try
                            {
                                Object tablet = key.GetValue("Tablet");
                                if (null != tablet)
                                {
                                    // Any non-zero DWORD counts as true.
                                    int intTablet = (int)tablet;
                                    if (intTablet == 0)
                                    {
                                        ti.Tablet = false;
                                    }
                                    else
                                    {
                                        ti.Tablet = true;
                                    }
                                }
                            }
                            catch
                            {

                            }

                            try
                            {
                                object value = key.GetValue("BkColor");
                                if (null != value)
                                {
                                    // The cast throws for a non-string value, which the empty
                                    // catch swallows, leaving BackgroundColor unchanged.
                                    tmpstr = (String)value;
                                    if (null != tmpstr)
                                    {
                                        ti.BackgroundColor = tmpstr;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        try
                        {
                            // An absent Caption comes back as null, which the null check filters;
                            // a non-string value throws and is ignored.
                            tmpstr = (String)key.GetValue("Caption");
                            if (null != tmpstr)
                            {
                                ti.Description = tmpstr;
                            }
                        }
                        catch
                        {

                        }
                        // True once the key has been read, however many individual values failed.
                        bRtn = true;
                    }
                }
                catch (Exception exception)
                {
                    CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
                }
                finally
                {
                    // Closing in finally releases the key handle even after an exception in the
                    // reads above.
                    try
                    {
                        if (null != key)
                        {
                            key.Close();
                        }
                    }
                    catch (Exception exception)
                    {
                        CLog.writeException("Unhandled Exception", TilesLogInfo.methodName(), exception);
                    }
                }
            }
            else
            {
                CLog.writeError("ti is null", TilesLogInfo.methodName());
            }
            return bRtn;
        }

        /// <summary>
        /// Fills tileInfos only when the file exists and the package holds at least one tile; in
        /// every other case the caller's array is left as it was and false is returned. Each
        /// non-null tile gets the file's last write time as DateAdded, so all tiles from one file
        /// share it; null entries are logged and left in the array for the caller to skip.
        /// </summary>
        public static bool parseXml(string xmlFile, ref TileInfo[] tileInfos)
        {
            bool bRtn = false;
            try
            {
                if (!string.IsNullOrEmpty(xmlFile))
                {
                    try
                    {
                        if (File.Exists(xmlFile))
                        {
                            SimpleTapXmlPackage pack = new SimpleTapXmlPackage(xmlFile);
                            if (pack.NumberOfTiles > 0)
                            {
                                tileInfos = pack.Tiles;
                                for (int i = 0; i < tileInfos.Length; i++)
                                {
                                    if (null != tileInfos[i])
                                    {
                                        tileInfos[i].DateAdded = File.GetLastWriteTime(xmlFile);
                                    }
                                    else
                                    {
                                        CLog.writeError("tileInfos[" + i.ToString(CultureInfo.InvariantCulture) + "] is null", TilesLogInfo.methodName());
                                    }
                                }
                                bRtn = true;
                            }
                        }
                        else
                        {
                            CLog.writeError("file '" + xmlFile + "' does not exist", TilesLogInfo.methodName());
                        }
                    }
                    catch (Exception exception)
                    {
                        CLog.writeException("Unhandled exception", TilesLogInfo.methodName(), exception);
                    }
                }
                else
                {
                    CLog.writeError("xmlFile is null or empty", TilesLogInfo.methodName());
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return bRtn;
        }
       
        /// <summary>
        /// Reads the version string from the local-machine hive on every access. A failed read is
        /// only logged, and the getter has no catch, so text that System.Version cannot parse makes
        /// the getter throw rather than return null.
        /// </summary>
        public static System.Version SimpleTapVersion
        {
            get
            {
                String regStr = "";
                if (false == RegistryFuncs.getRegistryString(Registry.LocalMachine, "Software\\Evritra\\SimpleTap", "Version", ref regStr))
                {
                    Evritra.TVT.Core.Logging.CLog.writeError("Unable to get Version from registry", TilesLogInfo.methodName());
                }
                return new System.Version(regStr);
            }
        }

        /// <summary>
        /// True only when the installed version, read through RegistryFuncs, sorts below xmlVer.
        /// Example: installed 2.1 against XML 2.2 compares as -1 and gives true; installed 2.1
        /// against XML 2.1.0 also gives true, because an undefined build number counts as lower
        /// than 0. A null xmlVer, a null installed version or an exception gives false.
        /// </summary>
        public static bool isXmlVersionNewerThanInstalledVersion(Version xmlVer)
        {
            bool rtn = false;
            try
            {
                if (null != xmlVer)
                {
                    Version assemblyVer = RegistryFuncs.InstalledSimpleTapVersion;
                    if (null != assemblyVer)
                    {
                        int comparison = assemblyVer.CompareTo(xmlVer);
                        if (-1 == comparison)
                        {
                            rtn = true;
                        }
                        else if (0 == comparison)
                        {
                            rtn = false;
                        }
                        else if (1 == comparison)
                        {
                            rtn = false;
                        }
                        else
                        {
                            // Any comparison result other than -1, 0 or 1 is treated as newer.
                            rtn = true;
                        }
                    }
                    else
                    {
                        CLog.writeError("assemblyVer is null", TilesLogInfo.methodName());
                    }
                }
                else 
                {
                    CLog.writeError("xmlVer is null", TilesLogInfo.methodName());
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return rtn;
        }

        /// <summary>
        /// Loads one XML package and appends its usable tiles. Deleteable and XmlFileName are
        /// stamped on each tile before initTileInfo because path resolution inside it needs the XML
        /// folder. Tiles that fail initTileInfo are skipped silently; registry overrides are
        /// applied afterwards, so a registry BkColor is stored after setTileBackgroundColor has
        /// already run and this method does not reapply it.
        /// </summary>
        void getTileData(string xmlFile, bool bDeleteable)
        {
            try
            {
                TileInfo[] tileInfos = null;
                if (!string.IsNullOrEmpty(xmlFile))
                {
                    if (parseXml(xmlFile, ref tileInfos))
                    {
                        for (int j = 0; j < tileInfos.Length; j++)
                        {
                            TileInfo ti = tileInfos[j];
                            if (null != ti)
                            {
                                ti.Deleteable   = bDeleteable;
                                ti.XmlFileName  = xmlFile;
                                if (initTileInfo(ref ti))
                                {
                                    loadTileRegistryData(ti);
                                    if (null != m_evritraTileArray)
                                    {
                                        // Insert at Count appends, so tiles keep the order of
                                        // files and of tiles within each file.
                                        m_evritraTileArray.Insert(m_evritraTileArray.Count, ti);
                                    }
                                    else
                                    {
                                        CLog.writeError("m_evritraTileArray is null", TilesLogInfo.methodName());
                                    }
                                }
                            }
                            else
                            {
                                CLog.writeError("ti is null", TilesLogInfo.methodName());
                            }
                        }
                    }
                }
                else
                {
                    CLog.writeError("xmlFile is null or empty", TilesLogInfo.methodName());
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
        }

        /// <summary>
        /// Runs the setup steps in a fixed order: background color, toggle background image for
        /// toggle tiles, then setTileInfoImage, and only if that accepts the tile, setTileAltImage
        /// so the alt image can override the icon. Returns false for null or rejected tiles.
        /// </summary>
        public static bool initTileInfo(ref TileInfo ti)
        {
            bool ok = false;
            try
            {
                if (null != ti)
                {
                    ti.setTileBackgroundColor();

                    if (TileType.Toggle == ti.Type)
                    {
                        ti.setTileToggleBackgroundImage();
                    }
                    if (setTileInfoImage(ref ti))
                    {
                        setTileAltImage(ref ti);
                        ok = true;
                    }
                }
                else
                {
                    CLog.writeError("ti is null", TilesLogInfo.methodName());
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return ok;
        }
        /// <summary>
        /// Reads tiles from four sources in order: the package list held by the base class (marked
        /// not deletable), then three folders searched recursively for user files (marked
        /// deletable). A missing folder only logs and the next source is still read; nothing here
        /// removes duplicates, so a package reached from two sources is added twice.
        /// </summary>
        void loadTiles() 
        {
            foreach (string xmlFile in SimpleTapLoader.xmlFiles)      
            {
                if (!string.IsNullOrEmpty(xmlFile))
                {
                    getTileData(xmlFile, false);
                }
                else
                {
                    CLog.writeError("xmlFile is null or empty: Evritra Tiles location",
                        TilesLogInfo.methodName());
                }
            }
            // The getter's result and the path must both be valid; a true result with an empty
            // path is treated as a failure.
            string userPath = null;
            if ((FileFuncs.getSimpleTapUserXmlFilesPath(ref userPath)) &&
                (!string.IsNullOrEmpty(userPath)))
            {
                Collection<string> files = XmlFileHelper.getFilesRecursive(userPath);
                foreach (string xmlFile in files)
                {
                    if (!string.IsNullOrEmpty(xmlFile))
                    {
                        getTileData(xmlFile, true);
                    }
                    else 
                    {
                        CLog.writeError("xmlFile is null or empty: user Tiles location",
                                TilesLogInfo.methodName());
                    }   
                }
            }
            else 
            {
                CLog.writeError("could not determine location for user tiles XML",
                                TilesLogInfo.methodName());
            }
            
            string userPathAllUsers = null;
            if ((FileFuncs.getSimpleTapAllUsersXmlFilesPath(ref userPathAllUsers)) &&
                (!string.IsNullOrEmpty(userPathAllUsers)))
            {
                Collection<string> files = XmlFileHelper.getFilesRecursive(userPathAllUsers);
                foreach (string xmlFile in files)
                {
                    if (!string.IsNullOrEmpty(xmlFile))
                    {
                        getTileData(xmlFile, true);
                    }
                    else
                    {
                        CLog.writeError("xmlFile is null or empty: all user Tiles location",
                                TilesLogInfo.methodName());
                    }
                }
            }
            else
            {
                CLog.writeError("could not determine location for all user tiles XML",
                                TilesLogInfo.methodName());
            }

            // This fourth folder is handled exactly like the two before it, including the
            // deletable flag.
            string userPathVer1_2 = null;
            if ((FileFuncs.getSimpleTapVer1_2XmlFilesPath(ref userPathVer1_2)) &&
                (!string.IsNullOrEmpty(userPathVer1_2)))
            {
                Collection<string> files = XmlFileHelper.getFilesRecursive(userPathVer1_2);
                foreach (string xmlFile in files)
                {
                    if (!string.IsNullOrEmpty(xmlFile))
                    {
                        getTileData(xmlFile, true);
                    }
                    else
                    {
                        CLog.writeError("xmlFile is null or empty: all user Tiles location",
                                TilesLogInfo.methodName());
                    }
                }
            }
            else
            {
                CLog.writeError("could not determine location for 1.2 XML",
                                TilesLogInfo.methodName());
            }

        }

        /// <summary>
        /// A null list only logs, leaving the loader with no list and loading nothing. Otherwise
        /// the static IgnoreTileVersion flag is read from the current-user hive before loadTiles
        /// runs, and all tiles are appended to the caller's list before the constructor returns.
        /// </summary>
        public TileLoader(ArrayList evritraTileArray)
        {
            if (null != evritraTileArray)
            {
                m_evritraTileArray = evritraTileArray;
                bool ignoreVer = false;
                RegistryFuncs.getRegistryBool(Microsoft.Win32.Registry.CurrentUser, "IgnoreTileVersion", ref ignoreVer, false);
                IgnoreTileVersion = ignoreVer;
                loadTiles();
            }
            else
            {
                CLog.writeError("evritraTileArray is null", TilesLogInfo.methodName());
            }
        }
    }
}   
