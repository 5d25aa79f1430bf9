/*
 * Subpackage kinds, Tile or Theme; Unknown is the zero default.
 */
namespace Evritra.SimpleTap.AddonInfo
{
    public enum SubpackageType
    {
        Unknown = 0,
        Tile,
        Theme
    }
}
