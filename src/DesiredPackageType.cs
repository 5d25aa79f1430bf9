/*
 * Package kind a caller asks for; Any is the zero default.
 */
namespace Evritra.SimpleTap.AddonInfo
{
    public enum DesiredPackageType
    {
        Any = 0,
        Tile,
        Theme
    }
}
