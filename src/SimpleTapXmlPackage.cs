/*
 * Reads add-on package descriptions from XML files into tile and theme objects, and writes
 * user-made tiles back to XML. Loading tries the 1.3 package schema first and, if that does not
 * apply, the single-tile 1.2 schema on the same reader. The parsed data is then copied into the
 * properties and into TileInfo and ThemeInfo arrays, filtered by the requested package type, the
 * installed version and each entry's culture list. Localized title, description, keywords, tip and
 * string table are chosen from the language list in SerializationLanguages, with the most specific
 * language applied last. Saving builds a one-tile 1.3 package from a TileInfo, writes image files
 * beside the target and serializes the package over that file; public methods and constructors log
 * exceptions instead of throwing.
 */
using System;
using System.Text;
using Evritra.SimpleTapResources;
using System.IO;
using System.Drawing;
using Evritra.TVT.Core.Logging;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Globalization;

namespace Evritra.SimpleTap.AddonInfo
{
    // ---------------- class SimpleTapXmlPackage - Contains info for a package
    public class SimpleTapXmlPackage
    {
        /// <summary>
        /// Set from the 1.3 package name; the 1.2 branch never sets it, so it stays null for those
        /// files.
        /// </summary>
        public string Name { get; private set; }

        public Version Version { get; private set; }

        public Author Author { get; private set; }

        /// <summary>
        /// Guid.Empty until a 1.3 file with a parseable ID is loaded; it is copied into every tile
        /// of the package, and a malformed ID is logged and leaves the previous value.
        /// </summary>
        public System.Guid ID;

        public string Copyright { get; set; }

        /// <summary>
        /// Loaded through TileLoader from the author's logo entry, resolved against CurrentXMLFile;
        /// only set when the package has an Author element.
        /// </summary>
        public System.Drawing.Image LogoImage { get; set; }

        public Version ReqdVersion { get; private set; }

        public string Install { get; set; }

        public string Uninstall { get; set; }

        public string[] Keywords { get; set; }

        /// <summary>
        /// Null unless the 1.3 package has its own LocalInfo; tiles and themes without LocalInfo
        /// take this same instance.
        /// </summary>
        public StringDictionary StringTable { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Tip { get; set; }

        public PackageType PackageType { get; private set; }

        public TileInfo[] TilesArray { get; private set; }

        public ThemeInfo[] ThemesArray { get; private set; }

        /// <summary>
        /// Path of the file being loaded; image names found in the XML (logo, toggle image) are
        /// resolved against it through TileLoader, so it has to hold the path before parsing
        /// starts.
        /// </summary>
        private string m_strCurrentXMLFile = "";

        public string CurrentXMLFile
        {
            get
            {
                return m_strCurrentXMLFile;
            }
            set
            {
                m_strCurrentXMLFile = value;
            }
        }

        /// <summary>
        /// Same array instance as TilesArray, so it is null when no tiles were parsed.
        /// </summary>
        public TileInfo[] Tiles
        {
            get
            {
                return TilesArray;
            }
        }

        // ------------- GetNumberOfSubpackages - Returns total number of subpkgs
        /// <summary>
        /// Return number of subpackages (total)
        /// </summary>
        /// <returns>
        /// int - total number of total tiles and themes (subpackages)
        /// </returns>
        public int NumberOfSubpackages
        {
            // Sum of both array lengths, with a null array counting as zero; for example 2 tiles
            // and no theme array give 2. A package rejected by the version check, or loaded with a
            // type filter, reports only what was actually parsed.
            get
            {
                int numberOfSubpackages = 0;
                try
                {
                    if (this.TilesArray != null)
                    {
                        numberOfSubpackages += this.TilesArray.Count();
                    }

                    if (this.ThemesArray != null)
                    {
                        numberOfSubpackages += this.ThemesArray.Count();
                    }
                }
                catch (Exception ex)
                {
                    CLog.writeException("Unhandled exception", TilesLogInfo.methodName(), ex);
                }

                return numberOfSubpackages;
            }
        }

        // ------------- GetNumberOfTiles - Returns total number of tiles
        /// <summary>
        /// Return number of tiles in package
        /// </summary>
        /// <returns>
        /// int - total number of tiles
        /// </returns>
        public int NumberOfTiles
        {
            // Zero when TilesArray is null, for example after a failed load, a failed version
            // check or when only themes were requested.
            get
            {
                int numberOfTiles = 0;
                try
                {
                    if (this.TilesArray != null)
                    {
                        numberOfTiles = this.TilesArray.Count();
                    }
                }
                catch (Exception ex)
                {
                    CLog.writeException("Unhandled exception", TilesLogInfo.methodName(), ex);
                }

                return numberOfTiles;
            }
        }

        // ------------- GetNumberOfThemes - Returns total number of themes
        /// <summary>
        /// Return number of themes in package
        /// </summary>
        /// <returns>
        /// int - total number of themes
        /// </returns>
        public int NumberOfThemes
        {
            // Zero when ThemesArray is null, which is the case for every 1.2 file and whenever
            // only tiles were requested.
            get
            {
                int numberOfThemes = 0;
                try
                {
                    if (this.ThemesArray != null)
                    {
                        numberOfThemes = this.ThemesArray.Count();
                    }
                }
                catch (Exception ex)
                {
                    CLog.writeException("Unhandled exception", TilesLogInfo.methodName(), ex);
                }

                return numberOfThemes;
            }
        }

        #region Constructors

        // ------------- Constructor - Used with default desiredPackageType
        /// <summary>
        /// Instantiate this object using default desiredPackageType.
        /// </summary>
        /// <param name="strXML">filename</param>
        public SimpleTapXmlPackage(string strXML)
            : this(strXML, DesiredPackageType.Any)
        {
        }

        /// <summary>
        /// Leaves every property at its default and loads nothing; isValid stays false because
        /// Version is only set while loading a file.
        /// </summary>
        public SimpleTapXmlPackage()
        {
        }

        // ------------- Constructor - Used with specified desiredPackageType
        /// <summary>
        /// Instantiate this object using specified desiredPackageType.
        /// </summary>
        /// <param name="strXML">filename</param>
        /// <param name="desiredPackageType">type of packages that are desired for processing</param>
        public SimpleTapXmlPackage(string strXML, DesiredPackageType desiredPackageType)
        {
            try
            {
                // Set first so that a file that fails to load keeps PackageType Unknown;
                // ParseXMLInfo changes it to Tile13 or Tile12.
                PackageType = AddonInfo.PackageType.Unknown;

                // Must come before LoadXMLInfo, because ParseXMLInfo resolves logo and toggle
                // images relative to CurrentXMLFile.
                CurrentXMLFile = strXML;

                // The success flag is not kept; callers check isValid or the counts afterwards.
                LoadXMLInfo(strXML, desiredPackageType);
            }
            catch (Exception ex)
            {
                CLog.writeException("Unhandled exception", TilesLogInfo.methodName(), ex);
            }
        }

        #endregion Constructors

        // ------------- StoreXmlInfo - Conversts to XmlTile1_3 format, & saves
        /// <summary>
        /// Converts xmlTile1_3 format & save in xmlFileName
        /// </summary>
        /// <param name="tileInfo">tile's xml information</param>
        public static void StoreXmlInfo(TileInfo tileInfo)
        {
            try
            {
                // Saves a tile as a new file in the user XML folder and rewrites
                // tileInfo.XmlFileName to that file, so the caller's object points at the saved
                // copy afterwards. Nothing is written when the folder cannot be found, tileInfo is
                // null or its current path has no base name.
                string strUserXMLFilesPath = null;

                if (FileFuncs.getSimpleTapUserXmlFilesPath(ref strUserXMLFilesPath) && !string.IsNullOrEmpty(strUserXMLFilesPath))
                {
                    if (tileInfo != null)
                    {
                        // Only the base name of the old path is kept, without folder or extension;
                        // "C:\tiles\weather.xml" gives "weather".
                        string strXmlFileNameToUse = Path.GetFileNameWithoutExtension(tileInfo.XmlFileName);

                        if (!string.IsNullOrEmpty(strXmlFileNameToUse))
                        {
                            // First candidate, in the example "user_weather.xml" in the user
                            // folder.
                            tileInfo.XmlFileName = Path.Combine(strUserXMLFilesPath, "user_" + strXmlFileNameToUse + ".xml");

                            int count = 1;

                            // Adds a number until a free name is found, trying user_weather1.xml
                            // up to user_weather19.xml; if all of these exist the loop stops at
                            // count 20 with user_weather19.xml, which WriteToXML then overwrites.
                            while (File.Exists(tileInfo.XmlFileName) && count < 20)
                            {
                                tileInfo.XmlFileName = Path.Combine(strUserXMLFilesPath, "user_" + strXmlFileNameToUse + count.ToString(CultureInfo.InvariantCulture) + ".xml");
                                count++;
                            }

                            // Runs only after the final name is chosen, because ParseToXmlPackage
                            // saves the logo and tile images next to tileInfo.XmlFileName and
                            // records those paths in the package.
                            XmlPackage1_3 xmlItem1_3 = ParseToXmlPackage(tileInfo);

                            WriteToXML(xmlItem1_3, tileInfo.XmlFileName, tileInfo);
                        }
                        else
                            CLog.writeError("Invalid xml filename", TilesLogInfo.methodName());
                    }
                    else
                        CLog.writeError("Some of the paramethers are null", TilesLogInfo.methodName());
                }
                else
                    CLog.writeError("could not determine path for user XML files", TilesLogInfo.methodName());
            }
            catch (Exception ex)
            {
                CLog.writeException("Unhandled exception", TilesLogInfo.methodName(), ex);
            }
        }

        // ------------- UpdateAndSaveXmlInfo - Converts to XmlTile1_3 format, & save
        /// <summary>
        /// Converts & updates to XmlTile1_3 format & save in xmlFileName
        /// </summary>
        /// <param name="tileInfo">tile's xml information</param>
        public static void UpdateAndSaveXmlInfo(TileInfo tileInfo)
        {
            try
            {
                // Rewrites an existing tile file in place from the tile's current values; unlike
                // StoreXmlInfo it keeps the file name, and it logs an error instead of creating a
                // file that does not exist yet.
                if (tileInfo != null)
                {
                    if (File.Exists(tileInfo.XmlFileName))
                    {
                        XmlPackage1_3 xmlItem1_3 = ParseToXmlPackage(tileInfo);

                        // The toggle image's path, the texts of every language and the cultures
                        // are kept only in the file, so they are carried over from the tile there.
                        XmlTile1_3 storedTile = null;
                        // The old file is read completely and its reader closed before WriteToXML
                        // reopens the same path for writing.
                        using (XmlReader xmlreader = XmlReader.Create(tileInfo.XmlFileName))
                        {
                            XmlSerializer serialize_1_3 = new XmlSerializer(typeof(XmlPackage1_3));
                            XmlSerializer serialize_1_2 = new XmlSerializer(typeof(XmlTile1_2));
                            // In a 1.3 file the tile with the same name is looked up; a 1.2 file
                            // holds one tile and only its toggle image is taken. With no name
                            // match, or when neither schema applies, nothing is carried over and
                            // those fields are written as ParseToXmlPackage left them, which does
                            // not set them.
                            if (serialize_1_3.CanDeserialize(xmlreader))
                            {
                                XmlTile1_3[] storedTiles = ((XmlPackage1_3)serialize_1_3.Deserialize(xmlreader)).xmltile;
                                storedTile = storedTiles?.FirstOrDefault(t => t.Name == tileInfo.TileName);
                            }
                            else if (serialize_1_2.CanDeserialize(xmlreader))
                            {
                                storedTile = new XmlTile1_3 { ToggleImage = ((XmlTile1_2)serialize_1_2.Deserialize(xmlreader)).toggleimage };
                            }
                        }

                        if (null != storedTile)
                        {
                            // ParseToXmlPackage always creates exactly one tile, so index 0 is the
                            // tile being saved.
                            xmlItem1_3.xmltile[0].ToggleImage = storedTile.ToggleImage;
                            xmlItem1_3.xmltile[0].LocalInfo = storedTile.LocalInfo;
                            xmlItem1_3.xmltile[0].Cultures = storedTile.Cultures;
                        }

                        WriteToXML(xmlItem1_3, tileInfo.XmlFileName, tileInfo);
                    }
                    else
                        CLog.writeError("Filename does not exist", TilesLogInfo.methodName());
                }
                else
                    CLog.writeError("Some of the paramethers are null", TilesLogInfo.methodName());
            }
            catch (Exception ex)
            {
                CLog.writeException("Unhandled exception", TilesLogInfo.methodName(), ex);
            }
        }

        // ------------- ParseToXmlPackage - Parses tileInfo object into xmlpkg
        /// <summary>
        /// Parse tileInfo object & returns the item of XmlPackage1_3 type
        /// </summary>
        /// <param name="tilePackage">tile's xml information</param>
        /// <returns>
        /// XmlPackage1_3 - parsed from the tileInfo object
        /// </returns>
        private static XmlPackage1_3 ParseToXmlPackage(TileInfo tilePackage)
        {
            // The package and its single tile are created before the try, so a partly filled
            // package, never null, is returned even when a later step throws, and the callers
            // write whatever was filled.
            XmlPackage1_3 xmlPackage = new XmlPackage1_3 { Author = new Author(), xmltile = new XmlTile1_3[1] { new XmlTile1_3() } };

            try
            {
                // Every user-saved package gets this same fixed name.
                xmlPackage.Name = "$user";

                // The installed version becomes the required version, so the saved file requires
                // exactly the version that wrote it. When no installed version can be read, only
                // Name is filled and the tile stays empty.
                Version installerVer = RegistryFuncs.InstalledSimpleTapVersion;

                if (null != installerVer)
                {
                    xmlPackage.ReqdVersion = installerVer.ToString();
                    // The package version is always written as 1.00.
                    xmlPackage.Version = "1.00";
                    xmlPackage.Author.Company = tilePackage.Company;
                    xmlPackage.Author.Copyright = tilePackage.Copyright;

                    // Side effect: the logo is saved to a file beside the target XML, e.g.
                    // "user_weather.xml.logo.bmp", and the XML refers to it by that full path.
                    if (tilePackage.LogoImage != null)
                    {
                        tilePackage.LogoImage.Save(tilePackage.XmlFileName + ".logo.bmp");

                        xmlPackage.Author.Logo = tilePackage.XmlFileName + ".logo.bmp";
                    }

                    xmlPackage.xmltile[0].Name = tilePackage.TileName;
                    xmlPackage.xmltile[0].Type = tilePackage.Type.ToString();

                    if (!string.IsNullOrEmpty(tilePackage.Assembly))
                    {
                        xmlPackage.xmltile[0].Assembly = tilePackage.Assembly;
                    }

                    if (!string.IsNullOrEmpty(tilePackage.PluginType))
                    {
                        xmlPackage.xmltile[0].PluginType = tilePackage.PluginType;
                    }

                    if (!string.IsNullOrEmpty(tilePackage.BackgroundColor))
                    {
                        xmlPackage.xmltile[0].BackColor = tilePackage.BackgroundColor;
                    }

                    if (!string.IsNullOrEmpty(tilePackage.ToggleBackgroundColor))
                    {
                        xmlPackage.xmltile[0].ToggleBackColor = tilePackage.ToggleBackgroundColor;
                    }

                    // The AltImage text only decides whether an image is written; the pixels come
                    // from tilePackage.Image, saved as "<xml path>.bmp", and that new path
                    // replaces AltImage in the XML.
                    if (!string.IsNullOrEmpty(tilePackage.AltImage))
                    {
                        Bitmap tileImage = (Bitmap)tilePackage.Image;

                        tileImage.Save(tilePackage.XmlFileName + ".bmp");

                        xmlPackage.xmltile[0].AltImage = tilePackage.XmlFileName + ".bmp";
                    }

                    xmlPackage.xmltile[0].CriticalToggle = tilePackage.CriticalToggle;
                    xmlPackage.xmltile[0].Evritra = tilePackage.EvritraDefault;
                    xmlPackage.xmltile[0].Show = tilePackage.Show;
                    xmlPackage.xmltile[0].DefaultPosition = new defaultPosition();
                    // TileLocation is stored as its ToString text and read back through
                    // convertLocation in ParseXMLInfo.
                    xmlPackage.xmltile[0].DefaultPosition.location = tilePackage.TileLocation.ToString();
                    xmlPackage.xmltile[0].Tip = tilePackage.Tip;

                    if (null != tilePackage.ContainedBrowser)
                    {
                        xmlPackage.xmltile[0].ContainedBrowser = tilePackage.ContainedBrowser;
                    }

                    // An order of -1 leaves order unwritten in the XML; any other value is stored.
                    if (-1 != tilePackage.Order)
                    {
                        xmlPackage.xmltile[0].DefaultPosition.order = tilePackage.Order;
                    }

                    if (null != tilePackage.Parameters)
                    {
                        xmlPackage.xmltile[0].Parameters = tilePackage.Parameters;
                    }

                    if (!string.IsNullOrWhiteSpace(tilePackage.ID.ToString()))
                    {
                        xmlPackage.ID = tilePackage.ID.ToString();
                    }

                    xmlPackage.xmltile[0].DelayFlyin = tilePackage.DelayFlyin;
                    xmlPackage.xmltile[0].Workspace = tilePackage.Workspace;
                }
                else
                {
                    CLog.writeError("installerVer is null", TilesLogInfo.methodName());
                }
            }
            catch (Exception ex)
            {
                CLog.writeException("Unhandled Exception", TilesLogInfo.methodName(), ex);
            }

            return xmlPackage;
        }

        // ------------- WriteToXML - Converts xml data (from XmlPackage1_3 format) into string & write into xmlpath
        /// <summary>
        /// Converts xml data (from ParseToXmlPackage1_3) into string & write into xmlpath
        /// </summary>
        /// <param name="xmlPackage">contains package's xml information</param>
        /// <param name="strXmlPath">Output filename string</param>
        /// <param name="tileInfo">contains tiles xml correstosponding to XmlPackage</param>
        private static void WriteToXML(XmlPackage1_3 xmlPackage, string strXmlPath, TileInfo tileInfo)
        {
            try
            {
                // tileInfo is only checked for null; the path and the content come from the other
                // two arguments.
                if (null != tileInfo)
                {
                    XmlSerializer serialize_1_3 = new XmlSerializer(typeof(XmlPackage1_3));

                    // Overwrites the target file and writes UTF-8; the writer is closed even if
                    // serialization throws.
                    using (TextWriter fileStream = new StreamWriter(strXmlPath, false, Encoding.UTF8))
                    {
                        serialize_1_3.Serialize(fileStream, xmlPackage);
                    }
                }
                else
                {
                    Logging.LogShortError("tileinfo is null");
                }
            }
            catch (Exception ex)
            {
                CLog.writeException("Unhandled Exception", TilesLogInfo.methodName(), ex);
            }
        }

        // ------------- isValid - Is it a valid object
        public bool isValid()
        {
            // Also true when the version check rejected the package's tiles and themes, since
            // Version is assigned before that check.
            bool returnvalue = false;

            try
            {
                // Version is only set by a successful 1.3 or 1.2 parse.
                if (null != Version)
                {
                    returnvalue = true;
                }
            }
            catch (Exception ex)
            {
                CLog.writeException("Unhandled exception", TilesLogInfo.methodName(), ex);
            }

            return returnvalue;
        }

        // ------------- LoadXMLInfo - Verifies xml against schema file
        /// <summary>
        /// Loads xml into its objects. (Verifies xml against schema file)
        /// </summary>
        /// <param name="strXML">filename</param>
        /// <param name="desiredPackageType">type of packages that are desired for processing</param>
        /// <returns>
        /// bool - state of the xml loading.  It passes back "false" if a failure occurs.
        /// </returns>
        private bool LoadXMLInfo(string strXML, DesiredPackageType desiredPackageType)
        {
            // Returns true once either schema produced an object; an empty name or a missing file
            // returns false without any log entry.
            bool fSuccess = false;

            try
            {
                if (!string.IsNullOrEmpty(strXML))
                {
                    if (File.Exists(strXML))
                    {
                        XmlSerializer serialize_1_3 = new XmlSerializer(typeof(XmlPackage1_3));

                        // The reader chain is disposed on every path, so the file is closed before
                        // the constructor returns.
                        using (StreamReader streamReader = new StreamReader(strXML))
                        using (XmlTextReader xmlreader = new XmlTextReader(streamReader))
                        {
                            // Whitespace nodes are dropped, and no external resources such as DTDs
                            // are fetched while reading.
                            xmlreader.WhitespaceHandling = WhitespaceHandling.None;
                            xmlreader.XmlResolver = null;

                            // The 1.3 package schema is checked against the root element first;
                            // only when it does not apply or yields null is the 1.2 single-tile
                            // schema tried on the same reader.
                            if (serialize_1_3.CanDeserialize(xmlreader))
                            {
                                XmlPackage1_3 xmlItem = serialize_1_3.Deserialize(xmlreader) as XmlPackage1_3;

                                if (null != xmlItem)
                                {
                                    fSuccess = true;

                                    // ParseXMLInfo's result is not used; success here only means
                                    // the XML was deserialized.
                                    ParseXMLInfo(xmlItem, desiredPackageType);
                                }
                            }

                            if (!fSuccess)
                            {
                                XmlSerializer serialize_1_2 = new XmlSerializer(typeof(XmlTile1_2));
                                if (serialize_1_2.CanDeserialize(xmlreader))
                                {
                                    XmlTile1_2 xmlItem = serialize_1_2.Deserialize(xmlreader) as XmlTile1_2;

                                    if (null != xmlItem)
                                    {
                                        fSuccess = true;

                                        ParseXMLInfo(xmlItem, desiredPackageType);
                                    }
                                }

                                // Neither schema matched, so a warning with the file name and a
                                // stack trace is logged, and the object stays as the constructor
                                // left it.
                                if (!fSuccess)
                                {
                                    string strMsg = "Could not load xml file: " + strXML;

                                    CLog.writeWarning(strMsg, TilesLogInfo.methodName(), 0, null, new StackTrace(new StackFrame()));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Malformed XML or a read error ends here and the method returns false.
                Logging.LogShortException("unhandled exception:" + strXML ?? "", ex);
            }

            return fSuccess;
        }

        // ------------- ParseXMLInfo - Parses data according to package types
        /// <summary>
        /// Parses xml data according to package types
        /// </summary>
        /// <param name="xmlItem">contain xml data</param>
        /// <param name="desiredPackageType">type of packages that are desired for processing</param>
        /// <returns>
        /// bool - state of the parsing.  It passes back "false" if a failure occurs.
        /// </returns>
        private bool ParseXMLInfo(SimpleTapSerialization xmlItem, DesiredPackageType desiredPackageType)
        {
            bool fReturnValue = false;

            // These locals are scratch output for every GetLocalInfo call (package, then each
            // tile, then each theme); GetLocalInfo resets them on each call, so values never carry
            // from one entry to the next.
            string title = null;
            string desc = null;
            string[] keywords = null;
            // GetLocalInfo gives each package, tile and theme that has LocalInfo its own table.
            StringDictionary stringTable = new StringDictionary();
            string tip = null;

            try
            {
                // The 1.3 branch fills the package properties, then a tile array and a theme
                // array; the 1.2 branch builds a single tile.
                XmlPackage1_3 xmlPackage1_3 = xmlItem as XmlPackage1_3;

                if (null != xmlPackage1_3)
                {
                    PackageType = AddonInfo.PackageType.Tile13;
                    Name = xmlPackage1_3.Name;
                    // new Version throws on a null or malformed string, and the catch at the end
                    // then stops parsing. Because Version is set before ReqdVersion, a bad
                    // ReqdVersion still leaves isValid true with no tiles or themes. Example:
                    // "1.00" parses to 1.0.
                    Version = new Version(xmlPackage1_3.Version);
                    ReqdVersion = new Version(xmlPackage1_3.ReqdVersion);
                    Install = xmlPackage1_3.Install;
                    Uninstall = xmlPackage1_3.Uninstall;
                    Author = new Author();

                    if (null != xmlPackage1_3.Author)
                    {
                        Author.Company = xmlPackage1_3.Author.Company;
                        Author.Copyright = xmlPackage1_3.Author.Copyright;
                        Copyright = xmlPackage1_3.Author.Copyright;
                        LogoImage = TileLoader.getLogoImage(CurrentXMLFile, xmlPackage1_3.Author.Logo);
                    }

                    // Package texts are set only when the package has LocalInfo; otherwise Title,
                    // Description, Keywords, StringTable and Tip stay null, and tiles or themes
                    // without their own LocalInfo inherit those nulls.
                    if (null != xmlPackage1_3.LocalInfo)
                    {
                        GetLocalInfo(xmlPackage1_3.LocalInfo, ref title, ref desc, ref keywords, ref stringTable, ref tip);
                        Title = title;
                        Description = desc;
                        Keywords = keywords;
                        StringTable = stringTable;
                        Tip = tip;
                    }

                    if (!string.IsNullOrWhiteSpace(xmlPackage1_3.ID))
                    {
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(xmlPackage1_3.ID))
                            {
                                ID = new System.Guid(xmlPackage1_3.ID);
                            }
                        }
                        catch (Exception ex)
                        {
                            CLog.writeException("unhandled exception: " + this.Name ?? "", TilesLogInfo.methodName(), ex);
                        }
                    }

                    // A required version newer than the installed program rejects every tile and
                    // theme unless TileLoader.IgnoreTileVersion is set; the package fields above
                    // are filled either way.
                    bool isVersionOk = isVersionOkay(ReqdVersion);

                    if (isVersionOk)
                    {
                        // ----------- parse Tile  ---------------
                        if (DesiredPackageType.Tile == desiredPackageType || DesiredPackageType.Any == desiredPackageType)
                        {
                            if (null != xmlPackage1_3.xmltile)
                            {
                                // One slot per XML tile, filled in order by indx, so TilesArray[i]
                                // corresponds to xmltile[i].
                                TilesArray = new TileInfo[xmlPackage1_3.xmltile.Count()];

                                int indx = 0;
                                foreach (XmlTile1_3 xmlTile1_3 in xmlPackage1_3.xmltile)
                                {
                                    TileInfo tileInfo = new TileInfo();

                                    tileInfo.SubpackageType = AddonInfo.SubpackageType.Tile;

                                    // Each tile gets the package's required version and package
                                    // version, parsed again for every tile.
                                    tileInfo.ReqdVersion = new Version(xmlPackage1_3.ReqdVersion);
                                    tileInfo.TileVersion = new Version(xmlPackage1_3.Version);
                                    tileInfo.TileName = xmlTile1_3.Name;
                                    tileInfo.Type = TileLoader.getTileType(xmlTile1_3.Type);
                                    tileInfo.Assembly = xmlTile1_3.Assembly;
                                    tileInfo.PluginType = xmlTile1_3.PluginType;
                                    tileInfo.BackgroundColor = xmlTile1_3.BackColor;
                                    tileInfo.AltImage = xmlTile1_3.AltImage;
                                    tileInfo.ToggleImage = TileLoader.getToggleImage(CurrentXMLFile, xmlTile1_3.ToggleImage);
                                    tileInfo.ToggleBackgroundColor = xmlTile1_3.ToggleBackColor;
                                    tileInfo.CriticalToggle = xmlTile1_3.CriticalToggle;
                                    tileInfo.EvritraDefault = xmlTile1_3.Evritra;
                                    tileInfo.Show = xmlTile1_3.Show;
                                    tileInfo.Parameters = xmlTile1_3.Parameters;
                                    tileInfo.DelayFlyin = xmlTile1_3.DelayFlyin;
                                    tileInfo.Workspace = xmlTile1_3.Workspace;
                                    // All tiles share the package ID parsed above, which is
                                    // Guid.Empty when the package has none.
                                    tileInfo.ID = ID;
                                    tileInfo.ContainedBrowser = xmlTile1_3.ContainedBrowser;

                                    // Order and location are copied only when DefaultPosition
                                    // exists; otherwise TileInfo keeps its own defaults.
                                    if (null != xmlTile1_3.DefaultPosition)
                                    {
                                        tileInfo.Order = xmlTile1_3.DefaultPosition.order;
                                        tileInfo.TileLocation = tileInfo.convertLocation(xmlTile1_3.DefaultPosition.location);
                                    }

                                    if (null != xmlPackage1_3.Author)
                                    {
                                        tileInfo.Company = xmlPackage1_3.Author.Company;
                                        tileInfo.Copyright = xmlPackage1_3.Author.Copyright;
                                        tileInfo.LogoImage = TileLoader.getLogoImage(CurrentXMLFile, xmlPackage1_3.Author.Logo);
                                    }

                                    if (null != xmlTile1_3.DefaultPosition)
                                    {
                                        tileInfo.Order = xmlTile1_3.DefaultPosition.order;
                                    }

                                    // A tile's own LocalInfo replaces the package texts as a
                                    // whole; a tile whose LocalInfo has no title gets a null title
                                    // rather than the package title.
                                    if (null != xmlTile1_3.LocalInfo)
                                    {
                                        GetLocalInfo(xmlTile1_3.LocalInfo, ref title, ref desc, ref keywords, ref stringTable, ref tip);
                                        tileInfo.Title = title;
                                        tileInfo.Description = desc;
                                        tileInfo.Keywords = keywords;
                                        tileInfo.StringTable = stringTable;
                                        tileInfo.Tip = tip;
                                    }
                                    else
                                    {
                                        tileInfo.Title = Title;
                                        tileInfo.Description = Description;
                                        tileInfo.Keywords = Keywords;
                                        tileInfo.StringTable = StringTable;
                                        tileInfo.Tip = Tip;
                                    }

                                    // Without a Cultures list IsApplicableToCulture is not
                                    // touched, so the tile keeps TileInfo's default.
                                    if (!String.IsNullOrWhiteSpace(xmlTile1_3.Cultures))
                                    {
                                        tileInfo.IsApplicableToCulture = IsCultureApplicableToCurrentCulture(xmlTile1_3.Cultures);
                                    }

                                    TilesArray.SetValue(tileInfo, indx);

                                    indx++;
                                }
                            }
                        }

                        // ----------- parse Theme  ---------------    
                        if ((DesiredPackageType.Theme == desiredPackageType || DesiredPackageType.Any == desiredPackageType) && null != xmlPackage1_3.xmltheme)
                        {
                            // Themes are read only when requested and present; the tile filter
                            // above does not affect them.
                            this.ThemesArray = new ThemeInfo[xmlPackage1_3.xmltheme.Count()];

                            int indx = 0;

                            if (!string.IsNullOrWhiteSpace(xmlPackage1_3.ID))
                            {
                                try
                                {
                                    if (!string.IsNullOrWhiteSpace(xmlPackage1_3.ID))
                                    {
                                        ID = new System.Guid(xmlPackage1_3.ID);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CLog.writeException("unhandled exception", TilesLogInfo.methodName(), ex);
                                }
                            }

                            foreach (XmlTheme xmlTheme in xmlPackage1_3.xmltheme)
                            {
                                ThemeInfo themeInfo = new ThemeInfo();

                                themeInfo.SubpackageType = AddonInfo.SubpackageType.Theme;

                                themeInfo.ReqdVersion = new Version(xmlPackage1_3.ReqdVersion);
                                themeInfo.Name = xmlTheme.Name;
                                themeInfo.Assembly = xmlTheme.Assembly;
                                themeInfo.PluginType = xmlTheme.PluginType;
                                themeInfo.AltImage = xmlTheme.AltImage;

                                if (null != xmlPackage1_3.Author)
                                {
                                    themeInfo.Copyright = xmlPackage1_3.Author.Copyright;
                                    themeInfo.LogoImage = TileLoader.getLogoImage(CurrentXMLFile, xmlPackage1_3.Author.Logo);
                                }

                                // Same inheritance rule as for tiles: own LocalInfo replaces the
                                // package texts, otherwise the package values are shared.
                                if (null != xmlTheme.LocalInfo)
                                {
                                    GetLocalInfo(xmlTheme.LocalInfo, ref title, ref desc, ref keywords, ref stringTable, ref tip);
                                    themeInfo.Title = title;
                                    themeInfo.Description = desc;
                                    themeInfo.Keywords = keywords;
                                    themeInfo.StringTable = stringTable;
                                    themeInfo.Tip = tip;
                                }
                                else
                                {
                                    themeInfo.Title = Title;
                                    themeInfo.Description = Description;
                                    themeInfo.Keywords = Keywords;
                                    themeInfo.StringTable = StringTable;
                                    themeInfo.Tip = Tip;
                                }

                                if (!String.IsNullOrWhiteSpace(xmlTheme.Cultures))
                                {
                                    // ThemeInfo starts with IsApplicableToCulture true, so a theme
                                    // without a Cultures list applies to every culture.
                                    themeInfo.IsApplicableToCulture = IsCultureApplicableToCurrentCulture(xmlTheme.Cultures);
                                }

                                this.ThemesArray.SetValue(themeInfo, indx);

                                indx++;
                            }
                        }
                    }
                    else
                    {
                        // On rejection TilesArray and ThemesArray stay null and the counts are
                        // zero, yet isValid is true because Version was already set.
                        CLog.writeError("Package '" + this.Name + "' requires newer version", AddonInfo.TilesLogInfo.methodName());
                    }
                }
                else
                {
                    // An object of neither schema type leaves this instance unchanged.
                    XmlTile1_2 xmlTile1_2 = xmlItem as XmlTile1_2;

                    if (null != xmlTile1_2)
                    {
                        TileInfo tileInfo = new TileInfo();

                        PackageType = AddonInfo.PackageType.Tile12;
                        // This branch sets no Name, Author, localized texts or ID; only the
                        // versions, PackageType and one tile come from the file.
                        ReqdVersion = new Version(xmlTile1_2.ReqdVersion);
                        // The 1.2 format's only version, so that a loaded 1.2 file counts as valid.
                        Version = ReqdVersion;

                        bool isVersionOk = isVersionOkay(ReqdVersion);

                        if (isVersionOk)
                        {
                            tileInfo.ReqdVersion = new Version(xmlTile1_2.ReqdVersion);
                            tileInfo.Type = TileLoader.getTileType(xmlTile1_2.type);
                            // The 1.2 path entry becomes the tile's Assembly.
                            tileInfo.Assembly = xmlTile1_2.path;
                            tileInfo.ThirdPartyClassName = xmlTile1_2.thirdpartytype;
                            tileInfo.AltImage = xmlTile1_2.altimage;
                            tileInfo.ToggleImage = TileLoader.getToggleImage(CurrentXMLFile, xmlTile1_2.toggleimage);
                            tileInfo.BackgroundColor = xmlTile1_2.backcolor;
                            tileInfo.ToggleBackgroundColor = xmlTile1_2.togglebackcolor;
                            tileInfo.Parameters = xmlTile1_2.parameters;
                            tileInfo.CriticalToggle = xmlTile1_2.criticaltoggle;
                            tileInfo.EvritraDefault = xmlTile1_2.evritra;
                            tileInfo.Show = xmlTile1_2.show;

                            if (null != xmlTile1_2.defaultposition)
                            {
                                tileInfo.Order = xmlTile1_2.defaultposition.order;
                            }

                            // The single tile is stored only when the version check passes;
                            // otherwise TilesArray stays null.
                            TilesArray = new TileInfo[1];

                            TilesArray.SetValue(tileInfo, 0);
                        }
                        else
                        {
                            CLog.writeError("Package '" + this.CurrentXMLFile + "' requires newer version", AddonInfo.TilesLogInfo.methodName());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, such as a malformed version string, stops parsing and keeps what
                // was filled so far; an array being filled may then hold null slots for entries
                // not yet reached.
                CLog.writeException("Unhandled exception in Package '" + (!string.IsNullOrEmpty(CurrentXMLFile) ? CurrentXMLFile : "") + "'", TilesLogInfo.methodName(), ex);
            }

            return fReturnValue;
        }


        // ------------- IsCultureApplicableToCurrentCulture - Is cult applicable
        /// <summary>
        /// Determines if the specified culture is applicable to the current culture
        /// </summary>
        /// <param name="cultures">comma-separated list of culture names (examples: "en-us, en-gb, fr, NOT de-at")</param>
        /// <returns>true if the specified culture is applicable to the current culture or false, otherwise</returns>
        private static bool IsCultureApplicableToCurrentCulture(string cultures)
        {
            // A null, empty or whitespace list means the entry applies to every culture.
            bool isCultureApplicable = true;

            // if the cultures parameter is not null, we need to check if the specified culture 
            // is equal to the current culture
            if (!string.IsNullOrWhiteSpace(cultures))
            {
                // Empty items from doubled commas are checked too; they resolve to the invariant
                // culture, whose empty name never matches.
                string[] cultureToCheckArray = cultures.Split(',');

                // Split always returns at least one item, so this holds for any non-blank input.
                if (cultureToCheckArray.Length > 0)
                {
                    // in the list of cultures, we are searching for:
                    // formula: (at least one "positive" culture matches the current culture) AND (no "negative" cultures match the current culture)
                    // example: "pt-br, en" - Portuguese Brazil or any version of English. No other languages.
                    // "*" stands for every culture; combined with "NOT" entries it excludes only those

                    bool hasPositiveMatch = false;
                    bool hasNegativeMatch = false;
                    bool hasWildcardMatch = false;

                    // From here the default flips: a non-empty list excludes the current culture
                    // unless an entry admits it.
                    isCultureApplicable = false;

                    foreach (string cultureToCheck in cultureToCheckArray)
                    {
                        string processedCultureToCheck = cultureToCheck.Trim();

                        if (String.Equals(processedCultureToCheck, "*", StringComparison.OrdinalIgnoreCase))
                        {
                            hasWildcardMatch = true;
                            continue;
                        }

                        bool isNegativeMatch = false;

                        try
                        {
                            // "NOT" is matched case-insensitively at the start of the entry and
                            // cut off; the rest, e.g. " de-at", is trimmed by
                            // IsCultureEqualToCurrentCulture, and "NOTde-at" is read the same way.
                            if (String.Compare(processedCultureToCheck, 0, "NOT", 0, "NOT".Length, true) == 0)
                            {
                                isNegativeMatch = true;

                                processedCultureToCheck = processedCultureToCheck.Substring("NOT".Length);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.LogShortException(ex);
                        }

                        // Matching covers the exact culture or its parent language, so "fr"
                        // matches fr-FR and fr-CA, while "fr-ca" matches only fr-CA.
                        bool thisMatch = IsCultureEqualToCurrentCulture(processedCultureToCheck);

                        if (thisMatch && isNegativeMatch != false)
                        {
                            hasNegativeMatch = true;
                        }
                        else if (thisMatch && isNegativeMatch == false)
                        {
                            hasPositiveMatch = true;
                        }
                    }

                    // Worked example with current culture de-AT: "*, NOT de-at" gives false, "de,
                    // NOT de-at" gives false, "de" and "*, NOT fr" give true, "en-us, fr" gives
                    // false.
                    if (hasWildcardMatch)
                    {
                        if (!hasNegativeMatch)
                            isCultureApplicable = true;
                    }
                    else if (hasPositiveMatch && !hasNegativeMatch)
                    {
                        isCultureApplicable = true;
                    }
                }
            }

            return isCultureApplicable;
        }

        // ------------- IsCultureEqualToCurrentCulture - Eq to Current Culture
        /// <summary>
        /// Determines if the specified culture string equals to the current culture
        /// </summary>
        /// <param name="culture">culture name (example: "en-us")</param>
        /// <returns>true if the specified culture matches the current culture or false, otherwise</returns>
        private static bool IsCultureEqualToCurrentCulture(string culture)
        {
            // assuming no match initially
            bool isMatch = false;

            // Trimming here also removes the space left after "NOT" in the caller.
            culture = culture.Trim();

            CultureInfo cultureToValidate = null;

            try
            {
                // Unknown names throw CultureNotFoundException, which is logged and counts as no
                // match.
                cultureToValidate = CultureInfo.GetCultureInfo(culture);
            }
            catch (Exception ex)
            {
                Logging.LogShortException(ex);
            }

            if (cultureToValidate != null)
            {
                if (!String.IsNullOrEmpty(cultureToValidate.Name))
                {
                    // do these cultures match exactly
                    isMatch = AreCulturesEqual(CultureInfo.CurrentCulture, cultureToValidate);

                    // Compares against CultureInfo.CurrentCulture, the formatting culture, whereas
                    // SerializationLanguages uses CurrentUICulture. Only one level up is tried:
                    // for fr-CA the parent is fr, so "fr" matches but "fr-fr" does not.
                    if (!isMatch)
                    {
                        // maybe just the language (e.g.: "fr") is present
                        // try to [drop off the region (e.g.: "fr") and check the languages]
                        CultureInfo parentCulture = CultureInfo.CurrentCulture.Parent;

                        // When the current culture is itself neutral, its parent is the invariant
                        // culture, whose empty name AreCulturesEqual rejects.
                        if (parentCulture != null)
                        {
                            isMatch = AreCulturesEqual(parentCulture, cultureToValidate);
                        }
                    }
                }
            }
            else
                Logging.LogShortError("myCulture is null");

            return isMatch;
        }

        // ------------- AreCulturesEqual - cultures are equal
        /// <summary>
        /// Determines if cultures are equal.  Culture names have to match exactly to be equal
        /// </summary>
        /// <param name="culture1">first culture</param>
        /// <param name="culture2">second culture</param>
        /// <returns>true if the specified culture matches the current culture or false, otherwise</returns>
        private static bool AreCulturesEqual(CultureInfo culture1, CultureInfo culture2)
        {
            // Names are compared ordinally ignoring case, so "en-US" and "EN-us" match but "en"
            // and "en-US" do not; an empty name never matches, and null arguments are logged and
            // give false.
            bool isMatch = false;

            if (culture1 != null && culture2 != null)
            {
                // valid input information
                if (!String.IsNullOrEmpty(culture1.Name) && !String.IsNullOrEmpty(culture2.Name))
                {
                    try
                    {
                        // do these cultures match exactly
                        if (String.Compare(culture1.Name, culture2.Name, StringComparison.OrdinalIgnoreCase) == 0)
                            isMatch = true;
                    }
                    catch (Exception ex)
                    {
                        Logging.LogShortException(ex);
                    }
                }
            }
            else
            {
                if (culture1 == null)
                    Logging.LogShortError("culture1 is null");

                if (culture2 == null)
                    Logging.LogShortError("culture2 is null");
            }

            return isMatch;
        }

        // ------------- GetLocalInfo - Returns title, description, keywords
        /// <summary>
        /// Returns title, description, keywords (as a list of names and message Ids), string table
        /// </summary>
        /// <param name="localInfo">local info entries to search</param>
        /// <param name="title">[out] returns the title</param>
        /// <param name="desc">[out] returns the description</param>
        /// <param name="keywords">[out] returns the keywords (as a comma-separated list of names of message Ids</param>
        /// <param name="tip">[out] returns the tip</param>
        /// <param name="stringTable">[out] returns the dictionary with {key, value} pairs as read from XML</param>
        private void GetLocalInfo(LocalInfo[] localInfo, ref string title, ref string desc, ref string[] keywords, ref StringDictionary stringTable, ref string tip)
        {
            try
            {
                // Outputs are reset on every call, so a field absent from all matching entries
                // comes back null, and the string table comes back empty rather than null.
                title = null;
                desc = null;
                keywords = null;
                tip = null;
                stringTable = new StringDictionary();

                if (null != localInfo)
                {
                    // Languages run from least to most specific ("", then e.g. "FR", then
                    // "FR-CA"), so a later match overwrites an earlier one field by field. For
                    // fr-CA, entries "" (title Weather), "fr" (title Meteo) and "fr-CA" (no title)
                    // yield "Meteo".
                    foreach (string language in SerializationLanguages.languages)
                    {
                        // When several entries share a language, the later one in the array wins
                        // for each field it fills.
                        foreach (LocalInfo l in localInfo)
                        {
                            // Writes back into the parsed entry: an entry without Lang becomes a
                            // default entry and matches the first language, "".
                            if (null == l.Lang)
                            {
                                l.Lang = "";
                            }

                            // Case-insensitive, so "fr-ca" in the XML matches "FR-CA"; a language
                            // slot left null compares unequal to every entry, including "".
                            if (0 == String.Compare(language, l.Lang, StringComparison.OrdinalIgnoreCase))
                            {
                                // found the language - get local info
                                if (!String.IsNullOrEmpty(l.Title))
                                {
                                    title = l.Title;
                                }

                                if (!String.IsNullOrEmpty(l.Description))
                                {
                                    desc = l.Description;
                                }

                                if (!String.IsNullOrEmpty(l.Tip))
                                {
                                    tip = l.Tip;
                                }

                                // Keywords are replaced as a whole, not merged, so the most
                                // specific entry that has keywords wins.
                                if (null != l.Keywords && 0 < l.Keywords.Count())
                                {
                                    int indx = 0;
                                    keywords = new string[l.Keywords.Count()];
                                    foreach (string keyword in l.Keywords)
                                    {
                                        keywords.SetValue(keyword, indx);
                                        indx++;
                                    }
                                }

                                // Unlike the other fields, the string table merges across
                                // languages: keys from all matching entries are kept, the most
                                // specific value wins for a repeated key, and blank keys or values
                                // are skipped.
                                if (null != stringTable && null != l.KeyedStrings)
                                {
                                    foreach (KeyedString kw in l.KeyedStrings)
                                    {
                                        if (!String.IsNullOrEmpty(kw.Key) && !String.IsNullOrEmpty(kw.Value))
                                        {
                                            // the language of KeyedStrings is ignored
                                            stringTable[kw.Key] = kw.Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception leaves the outputs as filled so far.
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), ex);
            }
        }

        // ------------- isVersionOkay - Is version OK
        /// <summary>
        /// Determines if the version is OK for loading
        /// </summary>
        /// <param name="ReqdVersion">version to be evaluated</param>
        /// <returns>true if the version is OK for loading or false, otherwise</returns>
        private static bool isVersionOkay(Version ReqdVersion)
        {
            // Starts false so that an exception from TileLoader rejects the package.
            bool fIsOkay = false;

            try
            {
                // Accepted when the required version is not newer than the installed one; a newer
                // requirement passes only with IgnoreTileVersion set.
                if (TileLoader.isXmlVersionNewerThanInstalledVersion(ReqdVersion))
                {
                    if (TileLoader.IgnoreTileVersion)
                    {
                        fIsOkay = true;
                    }
                    else
                        fIsOkay = false;
                }
                else
                    fIsOkay = true;
            }
            catch (Exception ex)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), ex);
            }

            return fIsOkay;
        }
    }
}
