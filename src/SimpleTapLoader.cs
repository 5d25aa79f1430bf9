using System;
using System.Collections.ObjectModel;
using Evritra.TVT.Core.Logging;
using Evritra.SimpleTapResources;

namespace Evritra.SimpleTap.AddonInfo
{
    /// <summary>
    /// contains the common code between ThemeLoader and TilesLoader
    /// </summary>
    public class SimpleTapLoader
    {
        /// <summary>
        /// indicates whether we have already loaded the add-on xml files
        /// </summary>
        private static bool HasLoadedAddOnXmlFiles;

        /// <summary>
        /// list of XML files
        /// </summary>
        private static Collection<string> m_xmlFiles;

        /// <summary>
        /// Initializes a new instance of the SimpleTapLoader class.
        /// </summary>
        protected SimpleTapLoader()
        {
        }

        /// <summary>
        /// Protected Properties
        /// 
        /// Gets or sets list of XML files.
        /// </summary>
        protected static Collection<string> xmlFiles
        {
            // The first read resolves the folder and scans it; every later read returns the cached
            // collection, even if the folder has changed since. The flag is static, so all loaders
            // share one scan.
            get
            {
                if (!HasLoadedAddOnXmlFiles)
                {
                    string strPath = null;
                    if (FileFuncs.getSimpleTapEvritraXmlFilesPath(out strPath) == true &&
                        !String.IsNullOrEmpty(strPath))
                    {
                        // The result is kept as it is returned; a null from the scan is cached the
                        // same as an empty list.
                        m_xmlFiles = XmlFileHelper.getTileFiles(strPath);
                    }
                    else
                    {
                        CLog.writeError("could not determine location for Evritra XML files", TilesLogInfo.methodName());
                    }
                    // The flag is set on failure too, so a missing path is logged once and later
                    // reads return null rather than retrying. Callers must handle a null
                    // collection.
                    HasLoadedAddOnXmlFiles = true;
                }
                return m_xmlFiles;
            }
        }
    }
}
