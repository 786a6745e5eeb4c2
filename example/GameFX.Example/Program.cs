/*
 * Turns a text grid into a byte TileMap, searches it with SimplePathFinder, prints the route and
 * paints it into a PNG through GraphicsEngine. The engine is built and draws every tile before the
 * search. Each path tile is then written into the map, and in OnChanged mode the engine redraws
 * that tile into the bitmap, which is saved afterwards. The exit code is 0 on success, 1 when no
 * path exists and 2 for bad arguments or a bad map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using LansaTo.GameFX.PathFinding;
using LansaTo.GameFX.TileMap;

namespace LansaTo.GameFX.Example {
  // Reads a map file ('.' floor, '#' wall, 'S' start, 'E' end; one line a row),
  // prints the path from S to E and draws the map with the path to a PNG.
  internal static class Program {
    /// <summary>
    /// Tile values stored in the map. Only Wall gets a resistance entry below, and Path is written
    /// only after the search, so it never affects the route.
    /// </summary>
    private const byte Floor = 0;
    private const byte Wall = 1;
    private const byte Path = 2;
    /// <summary>
    /// Pixel side of one tile, so the bitmap is width*16 by height*16 pixels.
    /// </summary>
    private const byte TileSize = 16;

    private static int Main(string[] args) {
      string[] rows = null;
      // Any other argument count, or any exception while reading the file, leaves rows null, and
      // the check below then prints the usage text.
      if (args.Length == 2) {
        try {
          rows = File.ReadAllLines(args[0]);
        }
        catch (Exception) {}
      }

      // Rows must all be as long as the first, because each row is indexed as width columns of one
      // flat array.
      if (rows == null || rows.Length == 0 || rows.Any(r => r.Length != rows[0].Length)) {
        return Usage();
      }

      var width = (ushort)rows[0].Length;
      var height = (ushort)rows.Length;
      var data = new byte[width * height];
      Coordinate? start = null, end = null;
      for (ushort y = 0; y < height; y++) {
        for (ushort x = 0; x < width; x++) {
          // Only '#' becomes a wall; 'S', 'E' and any other character are stored as floor. If a
          // mark appears twice, the last one in row order wins.
          data[TileMap<byte>.IndexOf(x, y, width)] = rows[y][x] == '#' ? Wall : Floor;
          if (rows[y][x] == 'S') {
            start = new Coordinate(x, y);
          }
          else if (rows[y][x] == 'E') {
            end = new Coordinate(x, y);
          }
        }
      }
      if (start == null || end == null) {
        return Usage();
      }

      var map = new TileMap<byte>(width, height, data);
      // Wall gets resistance 255, which keeps the search off wall tiles; floor values have no
      // entry.
      var finder = new SimplePathFinder<byte>(map, new Dictionary<byte, byte> { { Wall, 255 } }, start.Value, end.Value);
      using (var bitmap = new Bitmap(width * TileSize, height * TileSize)) {
        // OnChanged makes every later edit of a tile repaint that tile through the bitmap's
        // Graphics.
        var engine = new GraphicsEngine<byte>(map, Graphics.FromImage(bitmap), TileSize, TileSize, RenderMode.OnChanged);
        engine.ColorDictionary[Floor] = Color.White;
        engine.ColorDictionary[Wall] = Color.DimGray;
        engine.ColorDictionary[Path] = Color.Orange;
        // Paints the whole map first, because afterwards only path tiles are redrawn.
        engine.DrawAllTiles();

        Coordinate[] path;
        try {
          path = finder.GetFullPath();
        }
        catch (PathNotFoundException) {
          Console.WriteLine("No path found from S to E.");
          // The using block still disposes the bitmap on this early return.
          return 1;
        }

        // the path runs from End back to Start
        foreach (var c in path.Reverse()) {
          Console.WriteLine(c);
          // Each assignment repaints that tile in orange at once, since the engine runs in
          // OnChanged mode.
          map[c].Value = Path;
        }
        map.Commit();
        engine.Dispose();
        bitmap.Save(args[1], ImageFormat.Png);
      }
      return 0;
    }

    private static int Usage() {
      // Exit code 2 keeps bad input apart from the no-path exit code 1.
      Console.Error.WriteLine("usage: GameFX.Example.exe MAP.txt OUT.png (MAP: rows of equal length of '.', '#', one 'S' and one 'E')");
      return 2;
    }
  }
}
