using System;
using System.Drawing;
using System.Collections.Specialized;

namespace Evritra.SimpleTap.AddonInfo
{
    // class GenericObject - Base class
    public class GenericObject
    {
        /// <summary>
        /// Tells tile entries from theme entries when both are handled through this base type.
        /// </summary>
        public SubpackageType SubpackageType { get; set; }
    }

    // class ThemeInfo - Represent theme's xml info
    public class ThemeInfo : GenericObject
    {
        public ThemeInfo()
        {
            // True by default, so a theme without a Cultures attribute is shown for every culture.
            IsApplicableToCulture = true;
        }

        public Version ReqdVersion { get; set; }

        public string Name { get; set; }

        public string Assembly { get; set; }

        public string Copyright { get; set; }

        public Image LogoImage { get; set; }

        /// <summary>
        /// Keywords as a list of names and message Ids in the language of the current culture
        /// (PLEASE NOTE: message Ids must be transformed into real names at the point of use)
        /// </summary>
        public string[] Keywords { get; set; }

        /// <summary>
        /// String table as pairs of {key, value} in the language of the current culture.
        /// You can use it by just indexing with the key:      string value = StringTable[key];
        /// (PLEASE NOTE: StringTable may be null so please remember to check if it's null before retrieving values from it)
        /// </summary>
        public StringDictionary StringTable { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string PluginType { get; set; }

        public string AltImage { get; set; }

        public string Tip { get; set; }

        public Guid ID { get; set; }

        /// <summary>
        /// Only lowered by parsing when a culture list is present and excludes the current UI
        /// culture.
        /// </summary>
        public bool IsApplicableToCulture { get; set; }
    }
}
