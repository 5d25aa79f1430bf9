using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows;
using Evritra.SimpleTapResources;
using Evritra.TVT.Core.Logging;
using Microsoft.Win32;

namespace Evritra.SimpleTap.AddonInfo
{
    /// <summary>
    /// Information object for each Tile
    /// </summary>
    public class TileInfo : GenericObject
    {
        /// <summary>
        /// Background color constants
        /// </summary>
        public const string BLACK = "black";
        public const string RED = "red";
        public const string GREEN = "green";
        public const string BLUE = "blue";
        public const string GRAY = "gray";
        public const string GREY = "grey";
        public const string ORANGE = "orange";
        public const string PINK = "pink";
        public const string TEAL = "teal";
        public const string INDIGO = "indigo";
        public const string YELLOW = "yellow";

        /// <summary>
        /// maximum number of tiles to display on the screen
        /// </summary>
        public const int maxTileCount = 91;

        /// <summary>
        /// maximum number of displayable characters in a tile title
        /// </summary>
        public const int iMaxNumberTileCharacters = 24;

        /// <summary>
        /// Gets or sets the Third Party Class Name.
        /// </summary>
        public string ThirdPartyClassName { get; set; }

        /// <summary>
        /// Tile name to be stored in Windows Registry, and in the code.
        /// Do not use SPACES in this name. 
        /// </summary>
        private string m_strTileName;

        /// <summary>
        /// Gets or sets the tile name; if it is not set, the file name of the xml file is returned.
        /// </summary>
        public string TileName
        {
            get
            {
                string result = m_strTileName;
                if (String.IsNullOrEmpty(result))
                {
                    // With no name set, the XML file name is used, extension included. A null
                    // XmlFileName gives null here.
                    result = System.IO.Path.GetFileName(this.XmlFileName);
                }
                return result;
            }
            set
            {
                this.m_strTileName = value;
            }
        }

        /// <summary>
        /// Gets or sets Required SimpleTap version
        /// </summary>
        public System.Version ReqdVersion { get; set; }

        /// <summary>
        /// Gets or sets the TileVersion for this TileInfo object
        /// </summary>
        public System.Version TileVersion { get; set; }

        /// <summary>
        /// location and filename of alt image for the ThirdParty Plugin
        /// </summary>
        public string AltImage { get; set; }

        /// <summary>
        /// Tile Background color specified in XML file.
        /// </summary>
        private string m_strBackgroundColor;

        /// <summary>
        /// Gets or sets Tile Background color specified in XML file.
        /// </summary>
        public string BackgroundColor
        {
            get
            {
                return this.m_strBackgroundColor;
            }
            set
            {
                this.m_strBackgroundColor = value;
                // The setter maps the colour to a background image straight away. An empty or
                // unknown colour leaves the previous BackgroundImage in place instead of clearing
                // it.
                this.setTileBackgroundColor();
            }
        }

        /// <summary>
        /// Gets or sets title specified in XML file.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets description specified in XML file.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets description copyright in XML file.
        /// </summary>
        public string Copyright { get; set; }

        /// <summary>
        /// Gets or sets LogoImage from XML file.
        /// </summary>
        public System.Drawing.Image LogoImage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Keywords, if specified.
        /// </summary>
        public String[] Keywords { get; set; }

        /// <summary>
        /// Gets or sets StringTable (dictionary of multilanguage strings) from TileInfo in XML file.
        /// </summary>
        public StringDictionary StringTable { get; set; }

        /// <summary>
        /// Gets or sets delay for tiles.
        /// </summary>
        public Int32 DelayFlyin { get; set; }

        /// <summary>
        /// Gets or sets workspace in which the tile should appear
        /// </summary>
        public Int32 Workspace { get; set; }

        /// <summary>
        /// gets the number of displayable tiles (columns) per row
        /// </summary>
        /// <param name="iNumTiles">number of tiles (for one group)</param>
        /// <returns>number of columns per row</returns>
        public static int GetNumberOfTilesPerRow(int iNumTiles)
        {
            // When the count is 20 or less, this gives five columns, taken from
            // CalculateTilesPerRow.
            int iTilesPerRow = 5;

            // don't allow more than max tiles
            iNumTiles = Math.Min(iNumTiles, GetMaxTileCount());

            // In portrait, the extra line goes to the width: one more column is added when the
            // rounded rows × columns leave tiles over. For example, 23 tiles on a 768×1024 screen
            // give 2 max columns (768/140) and 6 max rows ((1024-70)/140). Rows then come to
            // round(√(23·2/6)) = round(√7) = 3, and columns to round(√(23·6/2)) = round(√69) = 8.
            // 3×8 covers 23, so nothing is added.
            if (SystemParameters.PrimaryScreenHeight > SystemParameters.PrimaryScreenWidth)
            {
                iTilesPerRow = TileInfo.CalculateTilesPerRow(iNumTiles);
                int iTilesPerCol = TileInfo.CalculateTilesPerColumn(iNumTiles);
                if (iTilesPerCol * iTilesPerRow < iNumTiles)
                {
                    iTilesPerRow++;
                }
            }
            else
            {
                iTilesPerRow = TileInfo.CalculateTilesPerRow(iNumTiles);
            }
            return iTilesPerRow;
        }

        /// <summary>
        /// gets the number of displayable tiles (columns) per column
        /// </summary>
        /// <param name="iNumTiles">number of tiles (for one group)</param>
        /// <returns>number of columns per column</returns>
        public static int GetNumberOfTilesPerColumn(int iNumTiles)
        {
            int iTilesPerCol = 2;

            // don't allow more than max tiles
            iNumTiles = Math.Min(iNumTiles, GetMaxTileCount());

            // This mirrors GetNumberOfTilesPerRow: in landscape, it is the column count that grows
            // by one when the rounded grid is too small.
            if (SystemParameters.PrimaryScreenHeight > SystemParameters.PrimaryScreenWidth)
            {
                iTilesPerCol = CalculateTilesPerColumn(iNumTiles);
            }
            else
            {
                iTilesPerCol = TileInfo.CalculateTilesPerColumn(iNumTiles);
                int iTilesPerRow = TileInfo.CalculateTilesPerRow(iNumTiles);
                if (iTilesPerRow * iTilesPerCol < iNumTiles)
                {
                    iTilesPerCol++;
                }
            }
            return iTilesPerCol;
        }

        /// <summary>
        /// Calculates the number of displayable tiles (columns) per row
        /// </summary>
        /// <param name="iNumTiles">number of tiles (for one group)</param>
        /// <returns>number of columns per row</returns>
        private static int CalculateTilesPerRow(int iNumTiles)
        {
            int iTilesPerRow = 5;

            // if it's > 20, calculate the number of columns & rows such that
            // it is a "square" and if necessary, there's room left over for one of the groups
            // if ( iNumberOfTiles <= 20 ) numColumns stays at 5
            if (iNumTiles > 20)
            {
                // The product is computed in integer arithmetic and divided before Sqrt, so the
                // fraction is dropped. The aspect of the result follows the screen's tile-cell
                // ratio. For example, 30 tiles at 1920×1080 give max 13 per row and 7 per column,
                // so 30·13/7 = 55 and round(√55) = 7 per row. If MaxTilesPerColumn is 0, because
                // the screen is 210 px high or less, this line divides by zero.
                iTilesPerRow = (int)System.Math.Round(System.Math.Sqrt(iNumTiles * MaxTilesPerRow / MaxTilesPerColumn));
            }
            else
            {
                iTilesPerRow = 5;
            }

            return iTilesPerRow;
        }

        /// <summary>
        /// Calculates the number of displayable tiles (rows) per column
        /// </summary>
        /// <param name="iNumTiles">number of tiles (for one group)</param>
        /// <returns>number of columns per row</returns>
        private static int CalculateTilesPerColumn(int iNumTiles)
        {
            int iTilesPerColumn = 2;
            // Up to 20 tiles, the row count steps: 2 rows up to 10 tiles, 3 rows for 11–15, and 4
            // rows for 16–20, with 5 per row throughout.
            if (iNumTiles > 20)
            {
                // This works like the row formula with the ratio inverted. For 30 tiles at
                // 1920×1080, 30·7/13 = 16 and √16 gives 4 rows, so 7×4 = 28 and the caller adds
                // one more row.
                iTilesPerColumn = (int)System.Math.Round(System.Math.Sqrt(iNumTiles * MaxTilesPerColumn / MaxTilesPerRow));
            }
            else if (iNumTiles > 15)
            {
                iTilesPerColumn = 4;
            }
            else if (iNumTiles > 10)
            {
                iTilesPerColumn = 3;
            }
            else
            {
                iTilesPerColumn = 2;
            }

            return iTilesPerColumn;
        }

        /// <summary>
        /// Gets the maximum number of displayable tiles (columns) per row. 
        /// </summary>
        public static int MaxTilesPerRow
        {
            get
            {
                // Each tile cell is treated as 140 px wide, truncated to whole tiles. For example,
                // a width of 1366 gives 9.
                return (int)System.Math.Truncate(SystemParameters.PrimaryScreenWidth / 140d);
            }

        }

        /// <summary>
        /// Gets the maximum number of displayable tiles (rows) per column 
        /// </summary>
        public static int MaxTilesPerColumn
        {
            get
            {
                // The height allows 140 px per tile after holding back 70 px for non-tile space.
                // For example, 768 gives (768-70)/140 = 4.98, truncated to 4.
                double tileAreaHeight = SystemParameters.PrimaryScreenHeight - 70d;
                return (int)System.Math.Truncate(tileAreaHeight / 140d); 
            }

        }

        /// <summary>
        /// gets maximum number of tiles. 
        /// 
        /// by default calculates the maximum number of tiles based on screen resolution.
        /// But supports an override of screen resolution, and will not return
        /// a number greater than the constant maxTileCount
        /// </summary>
        /// <returns>the maximum number of tiles that can be displayed on the screen</returns>
        public static int GetMaxTileCount()
        {
            // The constant acts only as an upper limit on the screen grid. For example, 13×7 = 91
            // at 1920×1080 reaches the limit exactly.
            int maxCount = MaxTilesPerColumn * MaxTilesPerRow;
            return Math.Min(maxCount, maxTileCount);
        }

        /// <summary> 
        /// Boolean indicating whether or not this tile should appear 
        /// in the list of tiles.
        /// Adaption to show/hide tiles (user override).
        /// </summary>
        public bool Show { get; set; }

        /// <summary> 
        /// Boolean indicating whether or not this is a tablet tile
        /// </summary>
        public bool Tablet { get; set; }

        /// <summary> 
        /// Boolean indicating whether or not this tile has already had its
        /// m_pointDefault member set, so that alignment can proceed.
        /// </summary>
        public bool PointDefaultSetForAlignment { get; set; }

        /// <summary> 
        /// Boolean indicating whether or not this tile is a Evritra Default tile
        /// for the 1st launch tutorial
        /// </summary>			
        public bool EvritraDefault { get; set; }

        /// <summary>
        /// image that is the "white" background inverted version
        /// </summary>
        public System.Drawing.Image ToggleImage { get; set; }

        /// <summary>
        /// image that is the background
        /// </summary>
        public System.Drawing.Image BackgroundImage { get; set; }

        /// <summary>
        /// image that is the toggle background to be shown when not rotating
        /// </summary>
        public System.Drawing.Image ToggleBackgroundImage { get; set; }

        /// <summary>
        /// the image found in the tile folder
        /// </summary>
        public System.Drawing.Image Image { get; set; }

        /// <summary>
        /// Boolean indicating this item can be deleted
        /// </summary>
        public Boolean Deleteable { get; set; }

        /// <summary>
        /// Boolean indicating that the item can be docked (undocked currently not used)
        /// </summary>
        public Boolean Dockable { get; set; }

        /// <summary>
        /// Gets or sets the Spinnable Boolean <br />
        /// Boolean indicating that the item can be spun (not used by tiles, used by logo animation)
        /// </summary>
        public Boolean Spinnable { get; set; }

        /// <summary>
        /// Gets or sets the Flickable Boolean.<br />
        /// Boolean indicating that the item can be spun (not used by tiles, used by logo animation)
        /// </summary>
        public Boolean Flickable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the item has been deleted.
        /// </summary>
        public Boolean Deleted { get; set; }

        /// <summary>
        /// Gets or sets the Critical Toggle Boolean.<br />
        /// Boolean indicating that the for tiles, this one must allow opening, because the 
        /// underlying process will be modal (prompt with OK).
        /// </summary>
        public Boolean CriticalToggle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the item has been aligned
        /// </summary>
        public Boolean HasBeenAligned { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the item has joined another group
        /// </summary>
        private int m_iJoinedGroup = -1;
        public int JoinedGroup
        {
            get
            {
                return this.m_iJoinedGroup;
            }

            set
            {
                this.m_iJoinedGroup = value;
            }
        }

        /// <summary>
        /// Variable for Order in Xml File.
        /// Used for ProcessSelf and ProcessTap (behaves like a switch statement).
        /// Also used to determine the initial location of2 the tile in the ininformation window.
        /// </summary>
        private Int32 m_order = -1;

        /// <summary>
        /// Gets or sets the order in Xml File.<br />
        /// Used for ProcessSelf and ProcessTap (behaves like a switch statement). <br />
        /// Also used to determine the initial location of2 the tile in the ininformation window.
        /// </summary>
        public Int32 Order
        {
            get
            {
                return this.m_order;
            }

            set
            {
                this.m_order = value;
            }
        }

        /// <summary>
        /// member variable for TileLocation (see TileLocation enum for options)
        /// </summary>
        private TileLocation m_TileLocation;

        /// <summary>
        /// Gets or sets TileLocation (see TileLocation enum for options)
        /// </summary>
        public TileLocation TileLocation
        {
            get
            {
                return this.m_TileLocation;
            }

            set
            {
                this.m_TileLocation =
                    value; /* IF THIS IS ASSIGNED SOMETHING, IT SHOULD BE TO AN TILE_LOCATION GLOBAL
                        THE INITIAL LOCATION OF THE TILE */
            }
        }

        /// <summary>
        /// Gets or sets the Assembly Name (of the Tile Plugin Class)
        /// </summary>
        public String Assembly { get; set; }

        /// <summary>
        /// Gets or sets the Parameters, which is a URL for Internet Browser Launcher Tiles<br />
        /// Or filepath to exe for Launcher Tiles
        /// </summary>
        public String Parameters { get; set; }

        /// <summary>
        /// Gets or sets the Tip from XML.
        /// </summary>
        public String Tip { get; set; }

        /// <summary>
        /// Contained Browser Settings, if this is a contained browser.
        /// </summary>
        public ContainedBrowserSettings ContainedBrowser { get; set; }

        /// <summary>
        /// Identifier that is unique across all systems
        /// </summary>
        public System.Guid ID { get; set; }

        /// <summary>
        /// indicates that this tile's xml file is applicable to culture
        /// </summary>
        public bool IsApplicableToCulture { get; set; }

        /// <summary>
        /// Gets or sets the PluginType
        /// </summary>
        public string PluginType { get; set; }

        /// <summary>
        /// background color of the "twice pressed" tile aka toggle tile 
        /// "Special Instructions" text
        /// </summary>
        public String ToggleBackgroundColor { get; set; }

        /// <summary>
        /// the xml file name corresponding to this tileinfo object
        /// </summary>
        public string XmlFileName { get; set; }

        /// <summary>
        /// the private backing store of the Company property
        /// </summary>
        private string m_strCompany;

        /// <summary>
        /// the company that this tile item belongs to. 
        /// 
        /// if null, "$user"
        /// </summary>
        public string Company
        {
            get
            {
                string result = m_strCompany;
                if (string.IsNullOrEmpty(result))
                {
                    // An empty or null company reads back as "$user", so IsUserCreatedTile and the
                    // registry keys treat an unset company as a user tile.
                    result = "$user";
                }
                return result;
            }

            set
            {
                m_strCompany = value;
            }
        } // end of Company property

        public bool IsUserCreatedTile
        {
            get
            {
                bool result = false;
                try
                {
                    // Company is never null here, because of the "$user" fallback, so the
                    // comparison cannot fail.
                    if (Company.Equals("$user", StringComparison.OrdinalIgnoreCase))
                    {
                        result = true;
                    } // end of if = $user
                } // end of try block
                catch (Exception exception)
                {
                    Logging.LogShortException(exception);
                }
                return result;
            } // end of indexer
        } // end of IsUserCreatedTile property

        /// <summary>
        /// gets the Registry Key for the Tile's company
        /// </summary>
        public string CompanyRegistryKey
        {
            get
            {
                string strCompanyRegKey = null;
                try
                {
                    // The key is relative, for example Add-ons\$user for a tile with no company;
                    // the caller chooses the hive.
                    strCompanyRegKey = "Add-ons" + @"\" + this.Company;
                } // end of try block
                catch (Exception exception)
                {
                    CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
                } // end of catch
                return strCompanyRegKey;
            } // end of CompanyRegistryKey property
        } // end of CompanyRegistryKey property

        /// <summary>
        /// gets the Registry Key for this tile
        /// </summary>
        public string TileRegistryKey
        {
            get
            {
                string strTileRegKey = null;
                try
                {
                    // The key is built from Company and TileName, both with their fallbacks. Two
                    // tiles with the same company and name, or the same XML file name when no name
                    // is set, share a key.
                    strTileRegKey = "Add-ons" + @"\" + this.Company + @"\" + this.TileName;
                } // end of try block
                catch (Exception exception)
                {
                    CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
                } // end of catch
                return strTileRegKey;
            } // end of TileRegistryKey property
        } // end of TileRegistryKey property

        /// <summary>
        /// the tile label will normally be the tile name,
        /// but for the contained browser, it will be a host name.
        /// </summary>
        public string TileLabel
        {
            // The first non-empty source wins, checked in order. Title comes first. Next is
            // TileName, unless it starts with "user_". After that the source depends on the
            // launcher kind, and the last case falls back to Description.
            get
            {
                // start with the empty string
                String result = "";

                // A Title, even one that is only whitespace, takes precedence over every other
                // source.
                if (String.IsNullOrEmpty(this.Title) == false)
                {
                    result = this.Title;
                } // end of TileName not empty check
                else if (String.IsNullOrEmpty(this.TileName) == false &&
                    this.TileName.StartsWith("user_", StringComparison.OrdinalIgnoreCase) == false)
                {
                    result = this.TileName;
                } // end of TileName not null check
                else if (this.Type == TileType.Launcher && 
                    this.SpecialLauncherType == SpecialLauncherTile.ContainedBrowser)
                {
                    // if it's a contained browser, get the HostName from the "URL"
                    // but handle not being able to do so
                    if (String.IsNullOrEmpty(this.Description) == false)
                    {
                        result = this.Description;
                    } // end of Description not empty check
                    else if (this.ContainedBrowser != null && this.ContainedBrowser.Url != null 
                        && String.IsNullOrWhiteSpace(this.ContainedBrowser.LanguageSpecificUrl) == false)
                    {
                        try
                        {
                            string host = (new Uri(this.ContainedBrowser.LanguageSpecificUrl)).Host;
                            if (String.IsNullOrEmpty(host) == false)
                            {
                                result = host;
                            } // end of if check for host not empty
                        } // end of try block
                        catch (Exception ex)
                        {
                            Evritra.SimpleTapResources.Logging.LogShortException(ex);
                        } // end of catch
                    } // end of check for contained browser with a Url
                } // end of contained browser check
                else if (this.Type == TileType.Launcher && this.SpecialLauncherType == SpecialLauncherTile.Browser)
                {
                    // if it's a browser, get the HostName from the "URL"
                    // but handle not being able to do so
                    if (String.IsNullOrEmpty(this.Description) == false)
                    {
                        result = this.Description;
                    } // end of Description not empty check
                    else if (String.IsNullOrWhiteSpace(this.Parameters) == false)
                    {
                        try
                        {
                            // The Parameters must be an absolute URI; otherwise the exception is
                            // logged and the label stays empty.
                            string host = (new Uri(this.Parameters)).Host;
                            if (String.IsNullOrEmpty(host) == false)
                            {
                                result = host;
                            } // end of if check for host not empty
                        } // end of try block
                        catch (Exception ex)
                        {
                            Evritra.SimpleTapResources.Logging.LogShortException(ex);
                        } // end of catch
                    } // end of check for contained browser with a Url
                } // end of browser check
                else if (this.Type == TileType.Launcher && this.SpecialLauncherType == SpecialLauncherTile.None)
                {
                    // TFS 31872 -- for 3rd party executable launcher tiles, use the Description Text 
                    // and if that's empty, use the file name of the executable of the assembly
                    if (String.IsNullOrEmpty(this.Description) == false)
                    {
                        result = this.Description;
                    } // end of Description not empty check
                    else
                    {
                        // For an executable launcher, the label falls back to the file name of
                        // Assembly, for example "app.exe" from a full path.
                        string fileName = System.IO.Path.GetFileName(this.Assembly);
                        if (String.IsNullOrEmpty(fileName) == false)
                        {
                            result = fileName;
                        } // end of fileName empty check
                    } // end of Description empty check
                }
                else
                {
                    // for non launcher and 4.1 launcher tiles, Description is the Tile's Label.
                    result = this.Description;
                } // end of Description not empty check
                return result;
            } // end of indexer
        } // end of TileLabel property

        /// <summary>
        /// Gets or sets the special launcher type. see the <see cref="SpecialLauncherTile"/> enumeration.
        /// </summary>
        public SpecialLauncherTile SpecialLauncherType { get; set; }

        /// <summary>
        /// Gets or sets TileInfo Size attribute.
        /// </summary>
        public System.Windows.Size Size { get; set; }

        /// <summary>
        /// Gets or sets TileInfo Type attribute.
        /// </summary>
        public TileType Type { get; set; }

        /// <summary>
        /// Gets or sets the date that this tile was added.
        /// </summary>
        public DateTime DateAdded { get; set; }

        /// <summary>
        /// the initial location of the tile
        /// </summary>
        public System.Windows.Point m_InitLocation { get; set; }

        /// <summary>
        /// default location for arranging tiles
        /// </summary>
        public System.Windows.Point m_pointDefault { get; set; }

        /// <summary>
        /// Initializes a new instance of the TileInfo class. <br />
        /// TileInfo Member function, which is used to instance each TileInfo. <br />
        /// Mainly used for debugging.
        /// </summary>
        public TileInfo()
        {
            this.Type = TileType.Launcher;
            this.SpecialLauncherType = SpecialLauncherTile.None;
            this.IsApplicableToCulture = true;
            this.Show = true;
            this.Workspace = 0;
            this.m_pointDefault = new System.Windows.Point(0, 0);

            // A portrait primary screen marks the tile as a tablet tile when it is created; this
            // is not updated if the screen later rotates.
            if (SystemParameters.PrimaryScreenHeight > SystemParameters.PrimaryScreenWidth)
            {
                this.Tablet = true;
            }
            else
            {
                this.Tablet = false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the TileInfo class. <br />
        /// TileInfo Member function, which is used to instance each TileInfo. <br />
        /// This version is a copy constructor for TileInfo, used primarily 
        /// to have a copy to be used by the Continue alignment event handler.
        /// </summary>
        public TileInfo(TileInfo ti)
        {
            // The copy is shallow: images, Keywords, ContainedBrowser and the other references are
            // shared with the source. StringTable, Title, Company, ThirdPartyClassName, LogoImage,
            // Deleted and TileLocation are not copied.
            if (ti != null)
            {
                this.BackgroundImage = ti.BackgroundImage;
                this.ToggleBackgroundImage = ti.ToggleBackgroundImage;
                this.Dockable = ti.Dockable;
                this.Flickable = ti.Flickable;
                this.Spinnable = ti.Spinnable;
                this.Deleteable = ti.Deleteable;
                this.JoinedGroup = ti.JoinedGroup;
                this.Image = ti.Image;
                // Init Location only used in a few cases... consider always path the center to the member func...
                this.m_InitLocation = ti.m_InitLocation;
                this.Size = ti.Size;
                // Assigning BackgroundColor runs setTileBackgroundColor, which can replace the
                // BackgroundImage copied above with the image for that colour.
                this.BackgroundColor = ti.BackgroundColor;
                this.ToggleBackgroundColor = ti.ToggleBackgroundColor;
                this.Parameters = ti.Parameters;
                this.Assembly = ti.Assembly;
                this.ToggleImage = ti.ToggleImage;
                this.Type = ti.Type;
                this.XmlFileName = ti.XmlFileName;
                this.Show = ti.Show;
                this.Description = ti.Description;
                this.EvritraDefault = ti.EvritraDefault;
                this.CriticalToggle = ti.CriticalToggle;
                this.m_pointDefault = ti.m_pointDefault;
                this.HasBeenAligned = ti.HasBeenAligned;
                this.SpecialLauncherType = ti.SpecialLauncherType;
                this.AltImage = ti.AltImage;
                this.Order = ti.Order;
                this.DateAdded = ti.DateAdded;
                this.PointDefaultSetForAlignment = ti.PointDefaultSetForAlignment;
                this.Tablet = ti.Tablet;
                // TileName is copied through its getter, so a name that was empty in the source
                // becomes the XML file name in the copy.
                this.TileName = ti.TileName;
                this.ReqdVersion = ti.ReqdVersion;
                this.PluginType = ti.PluginType;
                this.DelayFlyin = ti.DelayFlyin;
                this.Copyright = ti.Copyright;
                this.Keywords = ti.Keywords;
                this.Workspace = ti.Workspace;
                this.Tip = ti.Tip;
                this.ID = ti.ID;
                this.ContainedBrowser = ti.ContainedBrowser;
                this.IsApplicableToCulture = ti.IsApplicableToCulture;
            }
            else
            {
                CLog.writeError("ti is null", TilesLogInfo.methodName());
            }
        }

        /// <summary>
        /// attempts to set the background color for the tile.
        /// If setting the background color for the tile fails, sets it to no color
        /// </summary>
        public void setTileBackgroundColor()
        {
            if (!String.IsNullOrEmpty(this.BackgroundColor))
            {
                // Colours are matched case-insensitively, and "gray" and "grey" both map to the
                // gray image.
                if (this.BackgroundColor.ToUpperInvariant() == TileInfo.BLACK.ToUpperInvariant())
                {
                    this.BackgroundImage = Evritra.SimpleTapResources.ImageResources.black;
                }
                else if (this.BackgroundColor.ToUpperInvariant() == TileInfo.RED.ToUpperInvariant())
                {
                    this.BackgroundImage = Evritra.SimpleTapResources.ImageResources.red;
                }
                else if (this.BackgroundColor.ToUpperInvariant() == TileInfo.GREEN.ToUpperInvariant())
                {
                    this.BackgroundImage = Evritra.SimpleTapResources.ImageResources.green;
                }
                else if (this.BackgroundColor.ToUpperInvariant() == TileInfo.BLUE.ToUpperInvariant())
                {
                    this.BackgroundImage = Evritra.SimpleTapResources.ImageResources.blue;
                }
                else if (this.BackgroundColor.ToUpperInvariant() == TileInfo.GRAY.ToUpperInvariant() ||
                    this.BackgroundColor.ToUpperInvariant() == TileInfo.GREY.ToUpperInvariant())
                {
                    this.BackgroundImage = Evritra.SimpleTapResources.ImageResources.gray;
                }
                else if (this.BackgroundColor.ToUpperInvariant() == TileInfo.ORANGE.ToUpperInvariant())
                {
                    this.BackgroundImage = Evritra.SimpleTapResources.ImageResources.orange;
                }
                else if (this.BackgroundColor.ToUpperInvariant() == TileInfo.PINK.ToUpperInvariant())
                {
                    this.BackgroundImage = Evritra.SimpleTapResources.ImageResources.pink;
                }
                else if (this.BackgroundColor.ToUpperInvariant() == TileInfo.TEAL.ToUpperInvariant())
                {
                    this.BackgroundImage = Evritra.SimpleTapResources.ImageResources.teal;
                }
                else if (this.BackgroundColor.ToUpperInvariant() == TileInfo.INDIGO.ToUpperInvariant())
                {
                    this.BackgroundImage = Evritra.SimpleTapResources.ImageResources.indigo;
                }
                else if (this.BackgroundColor.ToUpperInvariant() == TileInfo.YELLOW.ToUpperInvariant())
                {
                    this.BackgroundImage = Evritra.SimpleTapResources.ImageResources.yellow;
                }
                else
                {
                    // This test always passes inside the outer check, so every unrecognised colour
                    // is logged as a warning.
                    if (!String.IsNullOrEmpty(this.BackgroundColor) == true)
                    {
                        CLog.writeWarning("Tile: " + (this.TileName ?? "")
                    + ". Invalid color: " + this.BackgroundColor + ". Defaulting to no tile background", "setTileBackgroundColor");
                    }
                }
            }
        }

        /// <summary>
        /// given a string, returns an image of the appropriate color.
        /// if color is invalid, returns null
        /// </summary>
        /// <param name="strToggleBackgroundColor">the toggle background color</param>
        /// <returns>the image to use (or null if the color is invalid/blank)</returns>
        public static Image getTileToggleBackgroundColor(string strToggleBackgroundColor)
        {
            Image img = null;
            // An empty colour gives a null image, and that case is logged as an error, unlike an
            // unknown colour.
            if (!String.IsNullOrEmpty(strToggleBackgroundColor))
            {
                if (String.Compare(strToggleBackgroundColor, TileInfo.BLACK, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    img = Evritra.SimpleTapResources.ImageResources.black;
                }
                else if (String.Compare(strToggleBackgroundColor, TileInfo.RED,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    img = Evritra.SimpleTapResources.ImageResources.red;
                }
                else if (String.Compare(strToggleBackgroundColor, TileInfo.GREEN,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    img = Evritra.SimpleTapResources.ImageResources.green;
                }
                else if (String.Compare(strToggleBackgroundColor, TileInfo.BLUE,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    img = Evritra.SimpleTapResources.ImageResources.blue;
                }
                else if (String.Compare(strToggleBackgroundColor, TileInfo.GRAY, StringComparison.OrdinalIgnoreCase) ==
                         0 ||
                         String.Compare(strToggleBackgroundColor, TileInfo.GREY, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    img = Evritra.SimpleTapResources.ImageResources.gray;
                }
                else if (String.Compare(strToggleBackgroundColor, TileInfo.ORANGE,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    img = Evritra.SimpleTapResources.ImageResources.orange;
                }
                else if (String.Compare(strToggleBackgroundColor, TileInfo.PINK,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    img = Evritra.SimpleTapResources.ImageResources.pink;
                }
                else if (String.Compare(strToggleBackgroundColor, TileInfo.TEAL,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    img = Evritra.SimpleTapResources.ImageResources.teal;
                }
                else if (String.Compare(strToggleBackgroundColor, TileInfo.INDIGO,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    img = Evritra.SimpleTapResources.ImageResources.indigo;
                }
                else if (String.Compare(strToggleBackgroundColor, TileInfo.YELLOW,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    img = Evritra.SimpleTapResources.ImageResources.yellow;
                }
                else
                {
                    // not an error, to not slow things down
                    CLog.writeWarning("invalid color: " + strToggleBackgroundColor, TilesLogInfo.methodName());
                }
            }
            else
            {
                CLog.writeError("strToggleBackgroundColor is null or empty", TilesLogInfo.methodName());
            }
            return img;
        }

        /// <summary>
        /// attempts to set the toggle background image based on the
        /// toggle background color member
        /// </summary>
        public void setTileToggleBackgroundImage()
        {
            try
            {
                if (!String.IsNullOrEmpty(this.ToggleBackgroundColor))
                {
                    // A null result, meaning an unknown colour, replaces any earlier toggle image.
                    this.ToggleBackgroundImage = TileInfo.getTileToggleBackgroundColor(this.ToggleBackgroundColor);
                }
                else
                {
                    CLog.writeError("ToggleBackgroundColor is null or empty", TilesLogInfo.methodName());
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
        }

        /// <summary>
        /// a helper for when calling p_tile_info.setPointDefaultForAlignment
        /// </summary>
        /// <param name="p"></param>
        public void setPointDefaultForAlignment(System.Windows.Point p)
        {
            try
            {
                // The flag is set only after the point, so alignment code that checks the flag
                // always sees a point that has been set.
                this.m_pointDefault = p;
                this.PointDefaultSetForAlignment = true;
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
        }

        /// <summary>
        /// function that takes a string, and converts it to a TileLocation "enum"
        /// </summary>
        /// <param name="strLocation">string representation of the tile location</param>
        /// <returns>tile location, if found; otherwise TileLocation.Center</returns>
        public TileLocation convertLocation(string strLocation)
        {
            TileLocation loc = TileLocation.Center;
            try
            {
                if (!String.IsNullOrEmpty(strLocation))
                {
                    // Matching ignores case, and numeric strings are also accepted by Enum.Parse,
                    // even values outside the enum. A name that is not in the enum throws
                    // ArgumentException, which is logged, and the result falls back to Center.
                    object parsedLocation = System.Enum.Parse(typeof(TileLocation), strLocation, true);
                    if (parsedLocation != null)
                    {
                        loc = (TileLocation)parsedLocation;
                    }
                    else
                    {
                        CLog.writeError("TileLocation Parse returned null for:" + strLocation, TilesLogInfo.methodName());
                    }
                }
            }
            catch (ArgumentException argEx)
            {
                CLog.writeException("Invalid argument: " + strLocation, TilesLogInfo.methodName(), argEx);
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return loc;
        }
    }
}
