/*
 * Kinds of special launcher tile; None is zero and the default.
 */
using Evritra.TVT.Core.Logging;


namespace Evritra.SimpleTap.AddonInfo
{
    public enum SpecialLauncherTile
    {
        None = 0,
        Suspend,
        Lock,
        Browser,
        ScreenLock,
        ContainedBrowser
    }
}
