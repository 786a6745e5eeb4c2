/*
 * Checks edit tracking and data replacement on a 3x2 TileMap holding 0..5 in row-major order. Each
 * edit raises Changed. Commit raises Committed with the changed tiles, and a second Commit with
 * nothing pending raises nothing. Reset, SetCurrentMapData and SetCurrentMap raise Committed with
 * Reprocess set. Clones compare equal by content, and data that doesn't fit the map is rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaTo.GameFX.TileMap;
using Xunit;

namespace LansaTo.GameFX.Tests {
  public class TileMapTests {
    private static TileMap<byte> NewMap() {
      return new TileMap<byte>(3, 2, new byte[] { 0, 1, 2, 3, 4, 5 });
    }

    [Fact]
    public void EditsRaiseChangedAndCommitHandsThemOn() {
      var map = NewMap();
      var changed = new List<Coordinate>();
      var commits = new List<MapCommittedEventArgs<byte>>();
      map.Changed += (s, e) => changed.Add(e.Tile.GetCoordinate());
      map.Committed += (s, e) => commits.Add(e);

      // (1,0) is index 1 and (2,1) is index 5, which gives current data 0,9,2,3,4,8; the original
      // data stays 0..5.
      map[1, 0].Value = 9;
      map[new Coordinate(2, 1)].Value = 8;
      map.Commit();
      map.Commit();

      Assert.Equal(new[] { new Coordinate(1, 0), new Coordinate(2, 1) }, changed);
      Assert.Equal(new byte[] { 0, 9, 2, 3, 4, 8 }, map.GetCurrentMapData());
      Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5 }, map.GetOriginalMapData());
      var commit = Assert.Single(commits);
      // An ordinary Commit does not ask listeners to reprocess the whole map.
      Assert.False(commit.Reprocess);
      Assert.Equal(new[] { new Coordinate(1, 0), new Coordinate(2, 1) }, commit.GetChangedTiles().Select(t => t.GetCoordinate()));
    }

    [Fact]
    public void ResetAndSetCurrentMapReplaceTheCurrentMap() {
      var map = NewMap();
      var commits = new List<MapCommittedEventArgs<byte>>();
      map.Committed += (s, e) => commits.Add(e);

      map[0, 0].Value = 7;
      map.Reset();
      Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5 }, map.GetCurrentMapData());

      map.SetCurrentMapData(new byte[] { 5, 5, 5, 5, 5, 5 });
      Assert.Equal(new byte[] { 5, 5, 5, 5, 5, 5 }, map.GetCurrentMapData());

      map.SetCurrentMap(NewMap().GetOriginalMapClone());
      Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5 }, map.GetCurrentMapData());
      // Three Committed events come from Reset, SetCurrentMapData and SetCurrentMap; the
      // uncommitted edit to 7 adds none.
      Assert.Equal(3, commits.Count);
      Assert.All(commits, c => Assert.True(c.Reprocess));

      map[2, 0].Value = 6;
      var clone = (TileMap<byte>)map.Clone();
      // The clone keeps the uncommitted 6 at (2,0), so it equals the map but differs from a fresh
      // one, which holds 2 there.
      Assert.Equal(map, clone);
      Assert.NotEqual(NewMap(), clone);
    }

    [Fact]
    public void RejectsDataThatDoesNotFitTheMap() {
      Assert.Throws<ArgumentException>(() => new TileMap<byte>(3, 2, new byte[5]));
      Assert.Throws<ArgumentException>(() => NewMap().SetCurrentMapData(new byte[7]));

      var raw = TileMap<byte>.Allocate(3, 2);
      raw[0] = new Tile<byte>(2, 1, 0);
      Assert.Throws<ArgumentException>(() => new TileMap<byte>(3, 2, raw));
      // raw holds one hand-made tile in slot 0, and both the constructor and SetCurrentMap reject
      // the array.
      Assert.Throws<ArgumentException>(() => NewMap().SetCurrentMap(raw));
    }
  }
}
