/*
 * Previews what a launcher would show. Called with add and a target, it first builds and saves one
 * launcher tile for that program path or web address. It then loads every tile and theme the
 * library finds and prints one line for each, plus the grid size the tile count needs. The save
 * comes before the loading so the new tile appears in the same listing.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Evritra.SimpleTap.AddonInfo;

namespace AddonInfoExample
{
    /// <summary>
    /// Lists the add-on tiles and themes as a launcher would, after saving a new launcher tile
    /// when asked: AddonInfoExample [add &lt;program path or http(s) URL&gt;]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The library logs through Trace; send its entries to standard error.
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Error));
            // Flushing after each write makes log lines appear at once, mixed in with the listing
            // on standard output.
            Trace.AutoFlush = true;

            if (args.Length > 0)
            {
                // Arguments, if any, must be exactly add and one target; with no arguments the
                // tool only lists.
                if (args.Length != 2 || args[0] != "add")
                {
                    Console.Error.WriteLine("usage: AddonInfoExample [add <program path or http(s) URL>]");
                    return 1;
                }
                string target = args[1];
                // The scheme test ignores case; a web address becomes a browser tile and anything
                // else a plain launcher, both on workspace 0.
                bool isUrl = target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                    target.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
                TileInfo tile = TileLoader.BuildTileInfoFromFileName(target,
                    isUrl ? SpecialLauncherTile.Browser : SpecialLauncherTile.None, 0);
                // The tile's XML is written before the loader runs below, which is what lets it be
                // listed.
                SimpleTapXmlPackage.StoreXmlInfo(tile);
            }

            ArrayList tiles = new ArrayList();
            // The loader's constructor fills the list passed to it; the loader object itself is
            // not kept.
            new TileLoader(tiles);
            Console.WriteLine("Tiles:");
            foreach (TileInfo tile in tiles)
            {
                // Only whether an image exists is printed, not its content.
                Console.WriteLine("  {0} | {1} | {2} | {3} | order {4} | workspace {5} | {6} | {7} | image: {8}",
                    tile.TileLabel, tile.Type, tile.SpecialLauncherType, tile.TileLocation, tile.Order,
                    tile.Workspace, tile.Company, tile.XmlFileName, tile.Image != null ? "yes" : "no");
            }
            // For 30 tiles the tests expect 7 per row and 5 per column, a 35-cell grid.
            Console.WriteLine("Grid for {0} tiles: {1} per row, {2} per column", tiles.Count,
                TileInfo.GetNumberOfTilesPerRow(tiles.Count), TileInfo.GetNumberOfTilesPerColumn(tiles.Count));

            Console.WriteLine("Themes:");
            foreach (Theme theme in new ThemeLoader().LoadThemes())
            {
                Console.WriteLine("  {0} | {1} | {2} | current: {3}",
                    theme.Company, theme.Info.Name, theme.Info.Title, theme.IsCurrent);
            }
            return 0;
        }
    }
}
