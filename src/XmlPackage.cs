/*
 * Defines the XmlSerializer classes for a version 1.3 package document: a Package root with author
 * details, repeated Tile and Theme elements, and per-language LocalInfo blocks. Tiles can embed
 * ContainedBrowserSettings and reuse defaultPosition and KeyedString from the other serialization
 * file.
 */
namespace Evritra.SimpleTap.AddonInfo
{
    using System;
    using System.Xml.Serialization;

    ////The serialization classes
    [Serializable]
    [XmlRoot("Package")]
    public class XmlPackage1_3 : SimpleTapSerialization
    {
        [XmlAttribute("ReqdVersion")]
        public string ReqdVersion { get; set; }

        public string Name { get; set; }

        public Author Author { get; set; }

        public string Version { get; set; }

        public string Install { get; set; }

        public string Uninstall { get; set; }

        public string ID { get; set; }
        
        /// <summary>
        /// XmlElement on an array writes each tile as a sibling Tile element directly under
        /// Package, with no wrapping list element; xmltheme and LocalInfo follow the same rule.
        /// </summary>
        [XmlElement("Tile")]
        public XmlTile1_3[] xmltile { get; set; }

        [XmlElement("Theme")]
        public XmlTheme[] xmltheme { get; set; }

        [XmlElement]
        public LocalInfo[] LocalInfo { get; set; }
    }

    [Serializable]
    [XmlRoot("Author")]
    public class Author
    {
        public string Company { get; set; }

        public string Copyright { get; set; }

        public string Logo { get; set; }
    }

    /// <summary>
    /// XmlRoot applies only when a tile is serialized on its own; inside a package the element name
    /// comes from the Tile attribute on xmltile.
    /// </summary>
    [Serializable]
    [XmlRoot("Tile")]
    public class XmlTile1_3
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string PluginType { get; set; }

        public string Assembly { get; set; }

        public string BackColor { get; set; }

        public string AltImage { get; set; }

        public string ToggleImage { get; set; }

        public string ToggleBackColor { get; set; }

        public string Parameters { get; set; }

        /// <summary>
        /// Plain ints have no DefaultValue, so they are written out each time and read as 0 when
        /// the element is absent.
        /// </summary>
        public int DelayFlyin { get; set; }

        public int Workspace { get; set; }

        public string Tip { get; set; }

        private bool m_bCriticalToggle;
        [System.ComponentModel.DefaultValue(false)]
        public bool CriticalToggle
        {
            get { return m_bCriticalToggle; }
            set { m_bCriticalToggle = value; }
        }

        /// <summary>
        /// Starts true so an omitted Show element, left out on write because it matched
        /// DefaultValue(true), reads back as true.
        /// </summary>
        private bool m_bShow = true;
        [System.ComponentModel.DefaultValue(true)]
        public bool Show
        {
            get { return m_bShow; }
            set { m_bShow = value; }
        }

        private bool m_bEvritra;
        [System.ComponentModel.DefaultValue(false)]
        public bool Evritra
        {
            get { return m_bEvritra; }
            set { m_bEvritra = value; }
        }

        public defaultPosition DefaultPosition { get; set; }

        [XmlElement]
        public LocalInfo[] LocalInfo { get; set; }

        [XmlElement]
        public ContainedBrowserSettings ContainedBrowser { get; set; }

        [XmlElement]
        public string Cultures { get; set; }
    }

    [Serializable]
    [XmlRoot("Theme")]
    public class XmlTheme
    {
        public string Name { get; set; }

        public string Assembly { get; set; }

        public string PluginType { get; set; }

        public string AltImage { get; set; }

        [XmlElement]
        public LocalInfo[] LocalInfo { get; set; }

        [XmlElement]
        public string Cultures { get; set; }
    }

    [Serializable]
    [XmlRoot("LocalInfo")]
    public class LocalInfo
    {
        [XmlAttribute("Lang")]
        public string Lang { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Keywords appear as a Keywords wrapper holding one Keyword element per string, while
        /// KeyedStrings below are bare repeated String elements.
        /// </summary>
        [XmlArrayItem("Keyword", typeof(string))]
        [XmlArray("Keywords")]
        public string[] Keywords { get; set; }

        [XmlElement("String")]
        public KeyedString[] KeyedStrings { get; set; }

        public string Tip { get; set; }
    }
}
