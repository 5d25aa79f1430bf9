/*
 * Two theme kinds; UserSelected is zero, so it is the default.
 */
namespace Evritra.SimpleTap.AddonInfo
{
    public enum ThemeTypes
    {
        UserSelected = 0,
        Package
    }
}
