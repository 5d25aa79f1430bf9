/*
 * Defines XmlSerializer classes for tile and contained-browser descriptions: an older tile layout
 * under a lowercase tile root, its position child, and the settings for an embedded browser.
 * ContainedBrowserSettings starts with one Url entry and one MobileUrl entry, Buddy and FullScreen
 * modes, and all four buttons on; XmlSerializer then overwrites whatever the XML supplies. Boolean
 * buttons reach the XML only through string shadow properties that write 0 or 1. After loading,
 * the language-specific getters pick a URL by walking SerializationLanguages.languages, and
 * CanMinimize and CanMaximize read the two modes.
 */
namespace Evritra.SimpleTap.AddonInfo
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Empty common base of the root types XmlTile1_2 and XmlPackage1_3; it adds no members or XML
    /// content.
    /// </summary>
    public class SimpleTapSerialization
    {
    }

    [Serializable]
    public class KeyedString
    {
        /// <summary>
        /// Written as an Id attribute, while Value becomes a child element, e.g. String Id="k"
        /// holding Value v when used from LocalInfo.
        /// </summary>
        [XmlAttribute("Id")]
        public string Key { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Tile in the 1.2 layout: child elements take the lowercase property names under a tile root,
    /// and the version attribute maps to ReqdVersion.
    /// </summary>
    [Serializable]
    [XmlRoot("tile")]
    public class XmlTile1_2 : SimpleTapSerialization
    {
        public string type { get; set; }

        public string path { get; set; }

        public string thirdpartytype { get; set; }

        public string altimage { get; set; }

        public string toggleimage { get; set; }

        public string backcolor { get; set; }

        public string togglebackcolor { get; set; }

        public string parameters { get; set; }

        [XmlAttribute("version")]
        public string ReqdVersion { get; set; }

        private bool m_bcriticaltoggle;
        /// <summary>
        /// With DefaultValue, XmlSerializer omits the element when the value equals the default; on
        /// reading, an absent element leaves the backing field as initialised.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool criticaltoggle
        {
            get { return m_bcriticaltoggle; }
            set { m_bcriticaltoggle = value; }
        }

        private bool m_bevritra;
        [System.ComponentModel.DefaultValue(false)]
        public bool evritra
        {
            get { return m_bevritra; }
            set { m_bevritra = value; }
        }
        /// <summary>
        /// Starts true so that a show element omitted on write, because it matched
        /// DefaultValue(true), reads back as true rather than false.
        /// </summary>
        private bool m_bshow = true;
        [System.ComponentModel.DefaultValue(true)]
        public bool show
        {
            get { return m_bshow; }
            set { m_bshow = value; }
        }

        public defaultPosition defaultposition { get; set; }
    }

    [Serializable]
    public class defaultPosition
    {
        [XmlAttribute("order")]
        public int order
        {
            get { return m_order; }
            set { m_order = value; }
        }

        /// <summary>
        /// Stays -1 when the order attribute is absent from the XML.
        /// </summary>
        private int m_order = -1;

        [XmlAttribute("location")]
        public string location { get; set; }
    }

    [Serializable]
    public class ContainedBrowserMode
    {
        [XmlAttribute]
        public int Height { get; set; }

        [XmlAttribute]
        public int Width { get; set; }

        /// <summary>
        /// The mode enum is written as the element's text by member name, with Height and Width as
        /// attributes.
        /// </summary>
        [XmlText]
        public ContainedBrowserType Value;
    }

    [Serializable]
    public class Url
    {
        /// <summary>
        /// The parameterless constructor that XmlSerializer needs; Value starts empty and Lang
        /// null.
        /// </summary>
        public Url()
            : this("")
        {
        }

        public Url(string url)
        {
            this.Value = url;
        }

        [XmlText]
        public string Value;

        [XmlAttribute]
        public string Lang;
    }

    [Serializable]
    public class ContainedBrowserSettings
    {
        public enum ContainedBrowserUrlType
        {
            Url,
            MobileUrl
        }
        public ContainedBrowserSettings()
            : this(string.Empty)
        {
        }

        public ContainedBrowserSettings(string address)
            : this(address, address)
        {
        }

        /// <summary>
        /// Both shorter constructors funnel here, and XmlSerializer uses the parameterless one, so
        /// the Buddy default mode, FullScreen alternate mode and all four buttons on remain for any
        /// element the XML leaves out.
        /// </summary>
        public ContainedBrowserSettings(
            string address,
            string mobileAddress)
        {
            this.AlternateMode = new ContainedBrowserMode();
            this.DefaultMode = new ContainedBrowserMode();

            this.AlternateMode.Value = ContainedBrowserType.FullScreen;
            this.DefaultMode.Value = ContainedBrowserType.Buddy;

            _url = address;
            this.Url = new SimpleTap.AddonInfo.Url[1];
            this.Url[0] = new SimpleTap.AddonInfo.Url(_url);

            _mobileUrl = mobileAddress;
            this.MobileUrl = new SimpleTap.AddonInfo.Url[1];
            this.MobileUrl[0] = new SimpleTap.AddonInfo.Url(_mobileUrl);

            this.RefreshButton = true;
            this.BackButton = true;
            this.ForwardButton = true;
            this.CloseButton = true;
        }

        /// <summary>
        /// Hold the address last given or looked up; the getters below overwrite them on every
        /// read.
        /// </summary>
        private string _url;
        private string _mobileUrl;

        public string LanguageSpecificUrl
        {
            get
            {
                _url = GetContainedBrowserUrl(ContainedBrowserSettings.ContainedBrowserUrlType.Url);
                return _url;
            }
        }

        public string LanguageSpecificMobileUrl
        {
            get
            {
                _mobileUrl = GetContainedBrowserUrl(ContainedBrowserSettings.ContainedBrowserUrlType.MobileUrl);
                return _mobileUrl;
            }
        }

        /// <summary>
        /// Picks Url or MobileUrl, then for each language in turn scans the entries for one whose
        /// Lang matches ignoring case and whose Value is non-empty. The break leaves only the inner
        /// loop, so a later language that also matches replaces the result: languages en then fr
        /// with entries en=A and fr=B give B. Returns an empty string when nothing matches.
        /// </summary>
        public string GetContainedBrowserUrl(ContainedBrowserSettings.ContainedBrowserUrlType urlType)
        {
            string url = "";

            Url[] myUrl = null;
            if (urlType == ContainedBrowserSettings.ContainedBrowserUrlType.Url)
            {
                myUrl = this.Url;
            }
            else
            {
                myUrl = this.MobileUrl;
            }

            foreach (string language in SerializationLanguages.languages)
            {
                foreach (Url u in myUrl)
                {
                    // A null Lang is stored back on the entry as an empty string, so entries
                    // without a Lang attribute can match an empty language string.
                    if (u.Lang == null)
                    {
                        u.Lang = "";
                    }
                    if (String.Compare(language, u.Lang,
                        System.StringComparison.OrdinalIgnoreCase) == 0 &&
                        !string.IsNullOrEmpty(u.Value))
                    {
                        url = u.Value;
                        break;
                    }
                }
            }

            return url;
        }

        public bool CanMinimize()
        {
            bool bRet = false;

            // True when either mode is Flyout or Buddy; the constructed Buddy default already
            // makes this true.
            if (ContainedBrowserType.Flyout == DefaultMode.Value ||
                ContainedBrowserType.Buddy == DefaultMode.Value ||
                ContainedBrowserType.Flyout == AlternateMode.Value ||
                ContainedBrowserType.Buddy == AlternateMode.Value)
            {
                bRet = true;
            }

            return bRet;
        }

        public bool CanMaximize()
        {
            bool bRet = false;

            // True when either mode is Window, FullScreen or FullScreenMinusToolbar; the
            // constructed FullScreen alternate already makes this true.
            if (ContainedBrowserType.Window == DefaultMode.Value ||
                ContainedBrowserType.FullScreen == DefaultMode.Value ||
                ContainedBrowserType.FullScreenMinusToolbar == DefaultMode.Value ||
                ContainedBrowserType.Window == AlternateMode.Value ||
                ContainedBrowserType.FullScreen == AlternateMode.Value ||
                ContainedBrowserType.FullScreenMinusToolbar == AlternateMode.Value)
            {
                bRet = true;
            }

            return bRet;
        }


        /// <summary>
        /// Not serialized itself; BackButtonSerialize carries it as 0 or 1, and the Forward,
        /// Refresh and Close buttons repeat this pattern.
        /// </summary>
        [XmlIgnore]
        public bool BackButton { get; set; }

        [XmlElement("BackButton")]
        public string BackButtonSerialize
        {
            get
            {
                if (!this.BackButton)
                {
                    return "0";
                }
                else
                {
                    return "1";
                }
            }
            // XmlConvert.ToBoolean accepts true, false, 1 or 0 and throws FormatException on any
            // other text, failing deserialization.
            set
            {
                this.BackButton = XmlConvert.ToBoolean(value);
            }
        }

        [XmlIgnore]
        public bool ForwardButton { get; set; }

        [XmlElement("ForwardButton")]
        public string ForwardButtonSerialize
        {
            get
            {
                if (!this.ForwardButton)
                {
                    return "0";
                }
                else
                {
                    return "1";
                }
            }
            set
            {
                this.ForwardButton = XmlConvert.ToBoolean(value);
            }
        }

        [XmlIgnore]
        public bool RefreshButton { get; set; }

        [XmlElement("RefreshButton")]
        public string RefreshButtonSerialize
        {
            get
            {
                if (!this.RefreshButton)
                {
                    return "0";
                }
                else
                {
                    return "1";
                }
            }
            set
            {
                this.RefreshButton = XmlConvert.ToBoolean(value);
            }
        }

        [XmlIgnore]
        public bool CloseButton { get; set; }

        [XmlElement("CloseButton")]
        public string CloseButtonSerialize
        {
            get
            {
                if (!this.CloseButton)
                {
                    return "0";
                }
                else
                {
                    return "1";
                }
            }
            set
            {
                this.CloseButton = XmlConvert.ToBoolean(value);
            }
        }

        /// <summary>
        /// Each entry is a sibling Url element with no wrapping list, which allows one entry per
        /// language.
        /// </summary>
        [XmlElement]
        public Url[] Url { get; set; }

        [XmlElement]
        public Url[] MobileUrl { get; set; }

        [XmlElement]
        public ContainedBrowserMode DefaultMode { get; set; }

        [XmlElement]
        public ContainedBrowserMode AlternateMode { get; set; }
    }
}
