using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.TVT.Core.Logging;
using System.IO;
using Microsoft.Win32;
using System.Globalization;
using Evritra.SimpleTapResources;

namespace Evritra.SimpleTap.AddonInfo
{
    /// <summary>
    /// Encapsulates all processing for loading Themes into a Theme[]
    /// </summary>
    public class ThemeLoader : SimpleTapLoader
    {
        /// <summary>
        /// list of all themes
        /// </summary>
        private List<Theme> m_ThemeList;

        /// <summary>
        /// Constructor for ThemeLoader
        /// </summary>
        public ThemeLoader()
        {
            try
            {
                m_ThemeList = new List<Theme>();
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
        } // end of constructor


        /// <summary>
        /// Loads all theme dlls and XML packages
        /// </summary>
        /// <returns>array of theme objects, or null if error occurs</returns>
        public Theme[] LoadThemes()
        {
            // Null is returned only if the list is missing or an exception escapes; no matching
            // themes gives an empty array, not null.
            Theme[] Themes = null;
            try
            {
                // look in C:\program file\evritra\xml dir for xml files 
                LoadEvritraFolderThemes();

                // at this point, m_ThemeList may contain themes from multiple sources
                if (m_ThemeList != null)
                {
                    // LoadThemes adds to the same list on every call without clearing it, so
                    // calling it twice on one loader returns each theme twice.
                    Themes = m_ThemeList.ToArray();
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
            return Themes;
        } // end of method

        /// <summary>
        /// Follows the expected directory structure to find subfolders of Evritra that contain Theme dlls.
        /// </summary>
        private void LoadEvritraFolderThemes()
        {
            try
            {
                // If xmlFiles is null, foreach throws here; the catch below logs it and leaves the
                // theme list empty instead of failing the load.
                foreach (string xmlFile in ThemeLoader.xmlFiles)
                {
                    if (!String.IsNullOrEmpty(xmlFile))
                    {
                        // Each file is handled on its own, and errors inside it are caught there,
                        // so one bad file does not stop the rest.
                        LoadThemeData(xmlFile);
                    }
                    else
                    {
                        CLog.writeError("xmlFile is null or empty: Evritra Tiles location", TilesLogInfo.methodName());
                    }
                } // end of foreach loop
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }
        } // end of method

        /// <summary>
        /// Adds a SimpleTapXmlPackage from the given file to m_ThemeList
        /// 
        /// Handles null inputs
        /// </summary>
        /// <param name="xmlFile">the path and file name of the Tile Info XML file</param>
        private void LoadThemeData(string xmlFile)
        {
            try
            {
                if (!String.IsNullOrEmpty(xmlFile))
                {
                    if (File.Exists(xmlFile))
                    {
                        SimpleTapXmlPackage xmlData = new SimpleTapXmlPackage(xmlFile, DesiredPackageType.Theme);
                        if (xmlData != null)
                        {
                            Theme oTheme = null;
                            // Only themes applicable to the user's culture are kept; the rest of
                            // the package is skipped without logging.
                            for (int i = 0; i < xmlData.NumberOfThemes; i++)
                            {
                                // add theme to list only if it's applicable to user's culture
                                if (xmlData.ThemesArray[i].IsApplicableToCulture)
                                {
                                    oTheme = new Theme();
                                    // set the company & theme info
                                    oTheme.Company = xmlData.Author.Company;
                                    oTheme.Info = xmlData.ThemesArray[i];
                                    // we've found the Info associated with this theme object
                                    oTheme.IsCurrent = IsCurrent(oTheme.Company, oTheme.Info.Name);

                                    // The theme's folder is taken from the XML file's location, so
                                    // assets are expected to sit next to the XML.
                                    oTheme.PathToTheme = Path.GetDirectoryName(xmlFile);
                                    // Themes whose assembly name starts with DefaultTheme, in any
                                    // case, go to the front so the default comes first. If there
                                    // are several, the last one loaded ends up first. A null
                                    // Assembly throws here and the catch drops the rest of this
                                    // file's themes.
                                    if (oTheme.Info.Assembly.StartsWith("DefaultTheme", true, CultureInfo.InvariantCulture))
                                    {
                                        m_ThemeList.Insert(0, oTheme);
                                    }
                                    else
                                    {
                                        m_ThemeList.Add(oTheme);
                                    }
                                }
                            } // end of for loop
                        }
                        else
                        {
                            CLog.writeError("xmlData is null for file '" + xmlFile + "'", TilesLogInfo.methodName());
                        }
                    }
                    else
                    {
                        CLog.writeError("file '" + xmlFile + "' does not exist", TilesLogInfo.methodName());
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
        /// Finds out if the specified company & theme name is the currently applied theme
        /// </summary>
        /// <param name="company">Theme's Company name</param>
        /// <param name="name">Theme's name</param>
        /// <returns>
        /// <c>true</c> if the specified company is current; otherwise, <c>false</c>.
        /// </returns>
        private bool IsCurrent(string company, string name)
        {
            bool isCurrent = false;
            // A missing key, a failed read or any exception leaves the result false, so no theme
            // is flagged as current.
            try
            {
                string strCurrentTheme = null;
                // find the value of HKCU\Software\Evritra\SimpleTap\Settings\Themes\CurrentTheme
                if (RegistryFuncs.getRegistryString(Registry.CurrentUser,
                    "Software\\Evritra\\SimpleTap\\Settings\\Themes",
                    "CurrentTheme", ref strCurrentTheme))
                {
                    // The registry value must have the form Company\Name. For example, company
                    // Acme and name Blue match "acme\blue", because the comparison ignores case.
                    string strTheme = company + "\\" + name;
                    if (strTheme.Equals(strCurrentTheme, StringComparison.InvariantCultureIgnoreCase))
                    {
                        isCurrent = true;
                    }
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("unhandled exception", TilesLogInfo.methodName(), exception);
            }

            return isCurrent;
        }



    } // end of ThemeLoader class
}
