/*
 * Tests SimplePathFinder on a 5x5 grid where a three-tile wall stands between start (0,2) and end
 * (4,2). It also tests NodeHeap ordering and Node adjacency. AssertWalkable checks the shape of a
 * path: it runs from End to Start, stays on value-0 tiles, and moves one tile per step, diagonally
 * only when that is allowed. Other tests check step-by-step moves, replanning after map edits,
 * checks on Start and End, and heap order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaTo.GameFX.PathFinding;
using LansaTo.GameFX.TileMap;
using Xunit;

namespace LansaTo.GameFX.Tests {
  public class PathFindingTests {
    // 5x5, Start (0,2), End (4,2), a wall (1) at x=2 from y=1 to y=3.
    private static readonly byte[] Walled = {
      0, 0, 0, 0, 0,
      0, 0, 1, 0, 0,
      0, 0, 1, 0, 0,
      0, 0, 1, 0, 0,
      0, 0, 0, 0, 0
    };

    private static SimplePathFinder<byte> NewFinder(TileMap<byte> map) {
      // Value 1 gets resistance 255, which these tests show blocks a tile; value 0 has no entry.
      return new SimplePathFinder<byte>(map, new Dictionary<byte, byte> { { 1, 255 } }, new Coordinate(0, 2), new Coordinate(4, 2));
    }

    private static void AssertWalkable(TileMap<byte> map, Coordinate[] path, bool diagonals) {
      Assert.Equal(new Coordinate(4, 2), path.First());
      Assert.Equal(new Coordinate(0, 2), path.Last());
      Assert.All(path, c => Assert.Equal(0, map[c].Value));
      for (int i = 1; i < path.Length; i++) {
        int dx = Math.Abs(path[i].X - path[i - 1].X), dy = Math.Abs(path[i].Y - path[i - 1].Y);
        // The condition dx+dy>0 rejects a repeated tile. Without diagonals, a step must change
        // exactly one axis.
        Assert.True(dx <= 1 && dy <= 1 && dx + dy > 0 && (diagonals || dx + dy == 1), "step " + path[i - 1] + " -> " + path[i]);
      }
    }

    [Fact]
    public void FullPathGoesAroundWallsFromEndBackToStart() {
      var map = new TileMap<byte>(5, 5, Walled);
      var finder = NewFinder(map);

      var straight = finder.GetFullPath();
      AssertWalkable(map, straight, false);

      finder.AllowDiagonals = true;
      var diagonal = finder.GetFullPath();
      AssertWalkable(map, diagonal, true);
      // Around this wall the shortest four-neighbour route has 9 tiles, for example through row 0.
      // A diagonal route can do it in 5: (0,2),(1,1),(2,0),(3,1),(4,2).
      Assert.True(diagonal.Length < straight.Length);
    }

    [Fact]
    public void NextMoveStepsFromStartToEndAndStaysThere() {
      var finder = NewFinder(new TileMap<byte>(5, 5, Walled));
      var path = finder.GetFullPath();

      // path.Length+1 calls: the reversed path without Start gives Length-1 moves, and then two
      // calls that both stay on End.
      var moves = Enumerable.Range(0, path.Length + 1).Select(i => finder.GetNextMove()).ToArray();

      Assert.Equal(path.Reverse().Skip(1).Concat(new[] { path[0], path[0] }), moves);

      finder.End = finder.Start;
      // When End equals Start, the path is that single tile and the next move stays put.
      Assert.Equal(new[] { finder.Start }, finder.GetFullPath());
      Assert.Equal(finder.Start, finder.GetNextMove());
    }

    [Fact]
    public void MapEditsReplanThePath() {
      var map = new TileMap<byte>(5, 5, Walled);
      var finder = NewFinder(map);
      // Index 1 is the tile next to End, because the path runs from End back to Start. An edit
      // without Commit already changes the next search.
      var blocked = finder.GetFullPath()[1];

      map[blocked].Value = 1;
      var around = finder.GetFullPath();
      AssertWalkable(map, around, false);
      Assert.DoesNotContain(blocked, around);

      // Walls down all of column x=2 close every route.
      for (ushort y = 0; y < 5; y++) {
        map[2, y].Value = 1;
      }
      map.Commit();
      Assert.Throws<PathNotFoundException>(() => finder.GetFullPath());

      // Reset restores the original Walled data, so a route exists again.
      map.Reset();
      AssertWalkable(map, finder.GetFullPath(), false);

      finder.ResistanceDictionary[1] = 0;
      // With resistance 0, walls become passable, so the route goes straight along row 2 and has 5
      // tiles.
      Assert.Equal(5, finder.GetFullPath().Length);
    }

    [Fact]
    public void BadStartOrEndIsRefused() {
      var map = new TileMap<byte>(5, 5, Walled);
      var finder = new SimplePathFinder<byte>(map);
      // A finder built without Start and End refuses to search. Valid coordinates here are 0..4,
      // so 5 is rejected on either axis.
      Assert.Throws<InvalidOperationException>(() => finder.GetFullPath());
      Assert.Throws<ArgumentOutOfRangeException>(() => finder.Start = new Coordinate(5, 0));
      Assert.Throws<ArgumentOutOfRangeException>(() => finder.End = new Coordinate(0, 5));
    }

    [Fact]
    public void HeapHandsOutNodesInCostOrder() {
      // A 13x1 map allows x from 0 to 12; a null resistance dictionary is accepted here.
      var finder = new SimplePathFinder<byte>(new TileMap<byte>(13, 1), null, new Coordinate(0, 0), new Coordinate(0, 0));
      var root = new Node<byte>(finder, null, 0, 0);
      // 7 and 13 share no factor, so i*7%13 visits every x from 0 to 12 for each run of 13 values
      // of i. Over 40 nodes this gives x=0 four times and every other x three times.
      var heap = new NodeHeap<byte>(Enumerable.Range(0, 40).Select(i => new Node<byte>(finder, root, (ushort)(i * 7 % 13), 0)));

      var costs = Enumerable.Range(0, 40).Select(i => heap.RemoveFirst().TotalCost).ToArray();

      // Taking out all 40 nodes in non-decreasing cost order shows the heap hands out the cheapest
      // node first.
      Assert.Equal(costs.OrderBy(c => c), costs);

      // removing the 4th node moves the last one (x = 2) under a dearer parent (x = 3)
      heap.Add(new[] { 0, 3, 1, 4, 5, 6, 2 }.Select(x => new Node<byte>(finder, root, (ushort)x, 0)));
      heap.RemoveAt(4);
      costs = Enumerable.Range(0, 6).Select(i => heap.RemoveFirst().TotalCost).ToArray();
      // The heap was empty before these seven nodes, so six remain after RemoveAt, and they must
      // still come out in order.
      Assert.Equal(costs.OrderBy(c => c), costs);
    }

    [Fact]
    public void AdjacentMeansAnyOfTheEightNeighbours() {
      var finder = new SimplePathFinder<byte>(new TileMap<byte>(5, 5));
      var node = new Node<byte>(finder, null, 2, 2);

      // Adjacency includes diagonals such as (1,3), but not the node itself or a tile two steps
      // away.
      Assert.True(node.IsAjacentTo(new Node<byte>(finder, null, 3, 2)));
      Assert.True(node.IsAjacentTo(new Node<byte>(finder, null, 2, 1)));
      Assert.True(node.IsAjacentTo(new Node<byte>(finder, null, 1, 3)));
      Assert.False(node.IsAjacentTo(new Node<byte>(finder, null, 2, 2)));
      Assert.False(node.IsAjacentTo(new Node<byte>(finder, null, 4, 2)));
    }
  }
}
