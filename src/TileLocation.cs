/*
 * Five tile positions; Center is zero and therefore the default value.
 */
namespace Evritra.SimpleTap.AddonInfo
{
    public enum TileLocation
    {
        Center = 0,
        Bottom,
        Left,
        Top,
        Right
    }
}
