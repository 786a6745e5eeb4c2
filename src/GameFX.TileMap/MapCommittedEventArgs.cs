/*
 * Carries the tiles queued since the last commit, plus a flag telling listeners to reprocess the
 * whole map instead.
 */
using System;
using System.Collections.Generic;

namespace LansaTo.GameFX.TileMap {
  public sealed class MapCommittedEventArgs<TData> : EventArgs where TData : struct {
    private readonly bool _reprocess;
    private readonly Tile<TData>[] _changedTiles;

    public MapCommittedEventArgs(Tile<TData>[] changedTiles, bool reprocessMap) {
      _reprocess = reprocessMap;
      _changedTiles = changedTiles;
    }

    public bool Reprocess {
      get { return _reprocess; }
    }

    /// <summary>
    /// Returns the stored array itself, not a copy.
    /// </summary>
    public Tile<TData>[] GetChangedTiles() {
      return _changedTiles;
    }

    /// <summary>
    /// Pushing onto a stack and then calling ToArray reverses the order, so the last changed tile's
    /// coordinate comes first.
    /// </summary>
    public Coordinate[] GetChangedTileCoordinates() {
      var tmp = new Stack<Coordinate>();
      for (uint i = 0; i < _changedTiles.LongLength; i++) {
        tmp.Push(_changedTiles[i].GetCoordinate());
      }
      return tmp.ToArray();
    }
  }
}
