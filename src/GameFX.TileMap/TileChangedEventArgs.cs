/*
 * Event data naming the tile whose value was set; the constructor refuses a null tile.
 */
using System;

namespace LansaTo.GameFX.TileMap {
  public class TileChangedEventArgs<TData> : EventArgs where TData : struct {
    private readonly Tile<TData> _tile;

    public TileChangedEventArgs(Tile<TData> tile) {
      if (tile == null) {
        throw new ArgumentNullException();
      }
      _tile = tile;
    }

    public Tile<TData> Tile {
      get { return _tile; }
    }
  }
}
