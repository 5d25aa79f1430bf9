/*
 * Pairs a parsed ThemeInfo with its file path, company and current flag; ThemeType starts as
 * Package.
 */
using System;

namespace Evritra.SimpleTap.AddonInfo
{
    // ---------------- class Theme - Represent theme's xml info
    public class Theme
    {
        public String PathToTheme { get; set; }

        public bool IsCurrent { get; set; }

        public string Company { get; set; }

        public ThemeInfo Info { get; set; }

        public ThemeTypes ThemeType = ThemeTypes.Package;
    }
}
