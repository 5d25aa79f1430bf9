/*
 * Package format values; Unknown is zero, so it is the default.
 */
namespace Evritra.SimpleTap.AddonInfo
{
    public enum PackageType
    {
        Unknown = 0,
        Tile12,
        Tile13,
        Tile20
    }
}
