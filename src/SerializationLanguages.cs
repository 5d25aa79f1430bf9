using System;
using Evritra.TVT.Core.Logging;
using System.Globalization;

namespace Evritra.SimpleTap.AddonInfo
{
    // ---------------- class SerializationLanguages
    public static class SerializationLanguages
    {
        public static string[] languages { get; private set; }
        /// <summary>
        /// Slots hold: no language, neutral language, specific culture.
        /// </summary>
        private const int NumLanguagesToCheck = 3;
        private const int LANG_CODE_NORWEGIAN = 0x14;

        // static ctor
        static SerializationLanguages()
        {
            if (!DefineLanguagesArray())
            {
                CLog.writeError("Error defining languages array", TilesLogInfo.methodName());
            }
        }

        // ------------- DefineLanguagesArray - Language index array is defined
        /// <summary>
        /// Language index array is defined
        ///     - logs an error and returns false if the current UI culture cannot be determined
        /// </summary>
        private static bool DefineLanguagesArray()
        {
            bool fReturnValue = false;
            // A missing culture name leaves its slot null; GetLocalInfo then finds no matching
            // entry for that slot.
            languages = new string[NumLanguagesToCheck];
            if (null != languages)
            {
                int indx = 0;
                // include header w/ no language information (required, since this is used as the default)
                languages[indx++] = "";

                CultureInfo currentCulture = CultureInfo.CurrentUICulture;

                // Every Norwegian variant is mapped to one culture built from the Norwegian
                // language code, so they all share one set of texts.
                if ((currentCulture.Parent.LCID & 0xFF) == LANG_CODE_NORWEGIAN)
                {
                    currentCulture = new CultureInfo(LANG_CODE_NORWEGIAN);
                }

                if (null != currentCulture)
                {
                    if (null != currentCulture.Parent && null != currentCulture.Parent.Name)
                    {
                        // Upper-cased to match the upper-case comparison form used in
                        // GetLocalInfo.
                        languages[indx++] = currentCulture.Parent.Name.ToUpperInvariant();    // ISO language (e.g., "EN")
                    }
                    else
                    {
                        CLog.writeError("currentCulture.Parent or currentCulture.Parent.Name is null", TilesLogInfo.methodName());
                    }
                    if (null != currentCulture.Name)
                    {
                        languages[indx++] = currentCulture.Name.ToUpperInvariant();           // culture name (e.g., "EN-US")
                    }
                    else
                    {
                        CLog.writeError("currentCulture.Name is null", TilesLogInfo.methodName());
                    }
                    fReturnValue = true;
                }
                else
                {
                    CLog.writeError("Unable to get CurrentUICulture (is null)", TilesLogInfo.methodName());
                }
            }
            else
            {
                CLog.writeError("Unable to allocate memory for languages array", TilesLogInfo.methodName());
            }

            return fReturnValue;
        }
    }
}
