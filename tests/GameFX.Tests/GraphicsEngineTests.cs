/*
 * Checks GraphicsEngine by drawing a 3x2 byte map into a 12x8 bitmap with 4-pixel tiles and
 * reading pixels back. NewEngine maps value 0 to blue and 1 to red, and every test draws into the
 * same bitmap and map fields, which xUnit builds anew for each test. The tests cover full draws,
 * grid and image styles, tile values without a colour, when each RenderMode repaints edits and
 * raises Paint, freezing, and swapping the working map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using LansaTo.GameFX.TileMap;
using Xunit;

namespace LansaTo.GameFX.Tests {
  public class GraphicsEngineTests {
    private const byte Size = 4;
    private readonly Bitmap _bitmap = new Bitmap(3 * Size, 2 * Size);
    /// <summary>
    /// Row-major data: row 0 is 0,1,0 and row 1 is 1,0,1, so tiles (1,0) and (0,1) are red.
    /// </summary>
    private readonly TileMap<byte> _map = new TileMap<byte>(3, 2, new byte[] { 0, 1, 0, 1, 0, 1 });

    private GraphicsEngine<byte> NewEngine(RenderMode mode) {
      var engine = new GraphicsEngine<byte>(_map, Graphics.FromImage(_bitmap), Size, Size, mode);
      engine.ColorDictionary[0] = Color.Blue;
      engine.ColorDictionary[1] = Color.Red;
      return engine;
    }

    private static Bitmap Solid(Color color) {
      var image = new Bitmap(Size, Size);
      using (var g = Graphics.FromImage(image)) {
        g.Clear(color);
      }
      return image;
    }

    private void AssertPixel(Color expected, int px, int py) {
      // Compares ARGB values because Color equality also compares names, so a named colour never
      // equals a pixel read back with GetPixel.
      Assert.Equal(expected.ToArgb(), _bitmap.GetPixel(px, py).ToArgb());
    }

    private void AssertTile(Color expected, int x, int y) {
      // Samples one pixel inside the tile, one in from its top-left corner, away from the grid
      // line on its right and bottom edges.
      AssertPixel(expected, x * Size + 1, y * Size + 1);
    }

    [Fact]
    public void DrawAllTilesPaintsEachTileInItsColour() {
      NewEngine(RenderMode.Manual).DrawAllTiles();

      AssertTile(Color.Blue, 0, 0);
      AssertTile(Color.Red, 1, 0);
      AssertTile(Color.Red, 0, 1);
      // Pixel (3,4) is the top-right pixel of tile (0,1), so the colour fills the tile to its edge
      // when no grid is drawn.
      AssertPixel(Color.Red, Size - 1, Size);
    }

    [Fact]
    public void GridAndImagesAreDrawnWhenAsked() {
      var engine = NewEngine(RenderMode.Manual);
      // Setting RenderStyle redraws by itself. With Grid, the last pixel column and row of each
      // tile stay at ARGB 0, the blank bitmap's transparent black.
      engine.RenderStyle = RenderStyle.Grid;
      AssertPixel(Color.Blue, Size - 2, Size - 2);
      Assert.Equal(0, _bitmap.GetPixel(Size - 1, Size - 2).ToArgb());
      Assert.Equal(0, _bitmap.GetPixel(Size - 2, Size - 1).ToArgb());

      engine.ImageDictionary[0] = Solid(Color.Green);
      engine.ImageDictionary[1] = Solid(Color.Green);
      engine.UsePrimitiveGraphics = false;
      // Tile (1,1) holds 0 and tile (1,0) holds 1. Both turn green once the engine draws images
      // instead of colours.
      AssertTile(Color.Green, 1, 1);
      AssertTile(Color.Green, 1, 0);
    }

    [Fact]
    public void UnknownTileDataThrowsOrTakesTheDefault() {
      var engine = NewEngine(RenderMode.Manual);
      engine.ColorDictionary.Remove(1);
      // Value 1 now has no colour and no image, so a full draw and a switch to images both throw.
      Assert.Throws<InvalidOperationException>(() => engine.DrawAllTiles());
      Assert.Throws<InvalidOperationException>(() => engine.UsePrimitiveGraphics = false);

      // With unknown values allowed, tile (0,0) also takes DefaultImage, because no image is
      // registered for value 0 either.
      engine.IgnoreUnkownTileData = true;
      engine.DefaultImage = Solid(Color.Green);
      AssertTile(Color.Green, 0, 0);

      engine.UsePrimitiveGraphics = true;
      engine.DefaultColor = Color.Yellow;
      // Back in colour mode, value 1 takes DefaultColor, while value 0 keeps its blue entry.
      AssertTile(Color.Yellow, 1, 0);
      AssertTile(Color.Blue, 0, 0);
    }

    [Theory]
    [InlineData(RenderMode.OnChanged, true, true)]
    [InlineData(RenderMode.OnCommitted, false, true)]
    [InlineData(RenderMode.Manual, false, false)]
    public void RenderModeDecidesWhenEditsAreDrawn(RenderMode mode, bool onChange, bool onCommit) {
      var engine = NewEngine(mode);
      engine.DrawAllTiles();
      var painted = new List<Rectangle>();
      engine.Paint += (s, e) => painted.Add(e.ChangedRectangle);

      _map[2, 0].Value = 1;
      AssertTile(onChange ? Color.Red : Color.Blue, 2, 0);
      _map.Commit();
      AssertTile(onCommit ? Color.Red : Color.Blue, 2, 0);
      // In OnChanged and in OnCommitted, exactly one Paint for tile (2,0) has been raised at this
      // point; in Manual mode none has.
      Assert.Equal(onCommit ? new[] { new Rectangle(2 * Size, 0, Size, Size) } : new Rectangle[0], painted);

      _map.SetCurrentMapData(new byte[] { 1, 1, 1, 1, 1, 1 });
      AssertTile(Color.Red, 0, 0);
      Assert.Equal(new Rectangle(0, 0, 3 * Size, 2 * Size), painted[painted.Count - 1]);
    }

    [Fact]
    public void FrozenEngineDrawsNothingUntilUnfrozen() {
      var engine = NewEngine(RenderMode.OnChanged);
      engine.DrawAllTiles();
      int frozen = 0;
      engine.Frozen += (s, e) => frozen++;

      engine.Freeze();
      _map[0, 0].Value = 1;
      // After Freeze and one edit, Frozen has been raised once and the edit is not drawn. Unfreeze
      // then draws the pending edit.
      Assert.Equal(1, frozen);
      AssertTile(Color.Blue, 0, 0);

      engine.Unfreeze();
      AssertTile(Color.Red, 0, 0);
    }

    [Fact]
    public void NewWorkingTileMapIsDrawnAndFollowed() {
      var engine = NewEngine(RenderMode.OnChanged);
      var other = new TileMap<byte>(3, 2, new byte[] { 1, 1, 1, 1, 1, 1 });

      // Assigning a new working map repaints the bitmap from it at once. After that, the engine
      // draws edits from that map and ignores edits to the old one.
      engine.WorkingTileMap = other;
      AssertTile(Color.Red, 0, 0);

      other[0, 0].Value = 0;
      _map[1, 0].Value = 0;
      AssertTile(Color.Blue, 0, 0);
      AssertTile(Color.Red, 1, 0);
    }
  }
}
