/*
 * Tile kinds numbered from zero upward; Unknown is the zero default.
 */
namespace Evritra.SimpleTap.AddonInfo
{
    public enum TileType
    {
         Unknown = 0,
         Launcher,
         Toggle,
         Slider,
         Plugin,
         ThirdParty
    }
}
