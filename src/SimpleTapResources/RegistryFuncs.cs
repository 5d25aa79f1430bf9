using System;
using Evritra.SimpleTap.AddonInfo;
using Evritra.TVT.Core.Logging;
using Microsoft.Win32;

namespace Evritra.SimpleTapResources
{
    // ---------------- class RegistryFuncs - Registry helpers
    public static class RegistryFuncs
    {
        private const string SIMPLETAP_KEY = "Software\\Evritra\\SimpleTap";
        private const string SETTINGS_KEY = SIMPLETAP_KEY + "\\Settings";
        private const string VERSION_VALUE = "Version";

        // ------------- InstalledSimpleTapVersion - Version of the installed SimpleTap
        /// <summary>
        /// HKLM\Software\Evritra\SimpleTap, Version; null when it is missing or not a version.
        /// </summary>
        public static Version InstalledSimpleTapVersion
        {
            get
            {
                Version installedVersion = null;
                string strVersion = null;
                if (getRegistryString(Registry.LocalMachine, SIMPLETAP_KEY, VERSION_VALUE, ref strVersion) &&
                    !Version.TryParse(strVersion, out installedVersion))
                {
                    CLog.writeError("invalid installed version: " + strVersion, TilesLogInfo.methodName());
                }
                return installedVersion;
            }
        }

        // ------------- getRegistryString - Reads a value as text
        /// <summary>
        /// True, with the value's text, when the key and the value exist; otherwise false, and value
        /// is left as it was.
        /// </summary>
        public static bool getRegistryString(RegistryKey root, string subKey, string valueName, ref string value)
        {
            bool fReturnValue = false;
            try
            {
                using (RegistryKey key = root.OpenSubKey(subKey))
                {
                    object data = (null != key) ? key.GetValue(valueName) : null;
                    if (null != data)
                    {
                        value = data.ToString();
                        fReturnValue = true;
                    }
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("could not read " + subKey + "\\" + valueName, TilesLogInfo.methodName(), exception);
            }
            return fReturnValue;
        }

        // ------------- getRegistryBool - Reads a DWORD setting of SimpleTap
        /// <summary>
        /// Reads the DWORD valueName under Software\Evritra\SimpleTap\Settings of root: non-zero is
        /// true. When it is missing or not a DWORD, value becomes defaultValue and false is returned.
        /// </summary>
        public static bool getRegistryBool(RegistryKey root, string valueName, ref bool value, bool defaultValue)
        {
            bool fReturnValue = false;
            value = defaultValue;
            try
            {
                using (RegistryKey key = root.OpenSubKey(SETTINGS_KEY))
                {
                    object data = (null != key) ? key.GetValue(valueName) : null;
                    if (data is int)
                    {
                        value = (0 != (int)data);
                        fReturnValue = true;
                    }
                }
            }
            catch (Exception exception)
            {
                CLog.writeException("could not read " + SETTINGS_KEY + "\\" + valueName, TilesLogInfo.methodName(), exception);
            }
            return fReturnValue;
        }
    }
}
