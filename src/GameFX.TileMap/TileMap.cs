/*
 * A grid of tiles kept twice, as an original layout and a current one, both stored row-major at
 * index y*width+x. A value set on a current tile is caught through that tile's Changed event,
 * queued once per tile and raised again as the map's Changed. Commit then publishes the queued
 * tiles in one Committed event and empties the queue. Tile events are hooked lazily, on first
 * indexer access or when the current layout is replaced, so changes made before that are not
 * tracked.
 */
using System;
using System.Collections.Generic;

namespace LansaTo.GameFX.TileMap {
  public class TileMap<TData> : IEquatable<TileMap<TData>>, ICloneable, IDisposable where TData : struct {
    protected readonly Tile<TData>[] _originalMap;
    protected readonly Tile<TData>[] _currMap;
    protected readonly Queue<Tile<TData>> _changedTiles;
    protected readonly ushort _width;
    protected readonly ushort _height;
    protected readonly uint _mapArrLength;
    protected bool _evntsInitized;
    private bool _disposed;

    /// <summary>
    /// Fills each slot with a tile at that slot's coordinate, holding default(TData).
    /// </summary>
    public static Tile<TData>[] Allocate(ushort width, ushort height) {
      var tmp = new Tile<TData>[width * height];
      for (ushort y = 0; y < height; y++) {
        for (ushort x = 0; x < width; x++) {
          tmp[IndexOf(x, y, width)] = new Tile<TData>(x, y, default(TData));
        }
      }
      return tmp;
    }

    /// <summary>
    /// Checks only that each slot's tile carries that slot's coordinate; a null slot throws instead
    /// of returning false.
    /// </summary>
    public static bool Validate(Tile<TData>[] rawMap, ushort width, ushort height) {
      for (ushort y = 0; y < height; y++) {
        for (ushort x = 0; x < width; x++) {
          var c = rawMap[IndexOf(x, y, width)].GetCoordinate();
          if (c.X != x || c.Y != y) {
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Clones each source tile into the destination, so the two arrays then hold distinct tile
    /// objects and none of the source's event handlers.
    /// </summary>
    public static void Copy(Tile<TData>[] destination, Tile<TData>[] source) {
      if (destination == null || source == null) {
        throw new ArgumentNullException("destination and/or source");
      }
      if (destination.Length != source.Length) {
        throw new ArgumentException("Destination array size does not match source array size.");
      }
      for (uint i = 0; i < source.Length; i++) {
        destination[i] = (Tile<TData>)source[i].Clone();
      }
    }

    /// <summary>
    /// The uint cast keeps the product from overflowing int; the largest case, 65535*65535 + 65535
    /// = 4294901760, still fits. For width 10, (3,2) gives 23.
    /// </summary>
    public static uint IndexOf(ushort x, ushort y, ushort width) {
      return ((uint)width * y) + x;
    }

    public static uint IndexOf(Coordinate c, ushort width) {
      return IndexOf(c.X, c.Y, width);
    }

    public static bool operator ==(TileMap<TData> left, TileMap<TData> right) {
      return Equals(left, right);
    }

    public static bool operator !=(TileMap<TData> left, TileMap<TData> right) {
      return !Equals(left, right);
    }

    /// <summary>
    /// Leaves both arrays full of nulls for a chained or derived constructor to fill; the flag only
    /// distinguishes this signature and must be false.
    /// </summary>
    protected TileMap(ushort width, ushort height, bool initMap_cannotBeTrue) {
      if (initMap_cannotBeTrue) {
        throw new ArgumentException("The initMap_cannotBeTrue parameter cannot be set to true.");
      }
      _width = width;
      _height = height;
      _mapArrLength = (uint)width * height;
      _originalMap = new Tile<TData>[_mapArrLength];
      _currMap = new Tile<TData>[_mapArrLength];
      _changedTiles = new Queue<Tile<TData>>();
    }

    public TileMap(ushort width, ushort height) {
      _width = width;
      _height = height;
      _mapArrLength = (uint)width * height;
      _originalMap = Allocate(width, height);
      _currMap = Allocate(width, height);
      _changedTiles = new Queue<Tile<TData>>();
    }

    /// <summary>
    /// Deep-copies the validated raw tiles into both layouts, so later changes to rawMap's tiles do
    /// not reach the map.
    /// </summary>
    public TileMap(ushort width, ushort height, Tile<TData>[] rawMap) : this(width, height, false) {
      if (!Validate(rawMap, width, height)) {
        throw new ArgumentException("Incoming rawMap is corrupt or has not been initialized properly.");
      }
      Copy(_originalMap, rawMap);
      Copy(_currMap, rawMap);
    }

    /// <summary>
    /// Values are set before any tile events are registered, so nothing is queued or raised here.
    /// </summary>
    public TileMap(ushort width, ushort height, TData[] mapData) : this(width, height) {
      if (mapData == null) {
        throw new ArgumentNullException("mapData");
      }
      if (mapData.Length != _mapArrLength) {
        throw new ArgumentException("mapData parameter's length invalid.");
      }
      for (uint i = 0; i < _mapArrLength; i++) {
        _originalMap[i].Value = mapData[i];
        _currMap[i].Value = mapData[i];
      }
    }

    public event EventHandler<TileChangedEventArgs<TData>> Changed;

    public event EventHandler<MapCommittedEventArgs<TData>> Committed;

    /// <summary>
    /// The first access hooks the Changed event of every current tile; until then the map does not
    /// notice value changes.
    /// </summary>
    public virtual Tile<TData> this[ushort x, ushort y] {
      get {
        if (!_evntsInitized) {
          RegesterTileEvents();
        }
        return _currMap[IndexOf(x, y, _width)];
      }
    }

    public virtual Tile<TData> this[Coordinate c] {
      get { return this[c.X, c.Y]; }
    }

    public ushort Width {
      get { return _width; }
    }

    public ushort Height {
      get { return _height; }
    }

    public virtual Tile<TData>[] GetCurrentMapClone() {
      return CloneRawMap(_currMap);
    }

    public virtual TData[] GetCurrentMapData() {
      return CloneRawMapData(_currMap);
    }

    public virtual Tile<TData>[] GetOriginalMapClone() {
      return CloneRawMap(_originalMap);
    }

    public TData[] GetOriginalMapData() {
      return CloneRawMapData(_originalMap);
    }

    /// <summary>
    /// Handlers are detached first because Copy replaces the tile objects, then attached to the new
    /// tiles. Pending changes are dropped, and a reprocess commit tells listeners to rebuild
    /// everything.
    /// </summary>
    public virtual void SetCurrentMap(Tile<TData>[] rawMap) {
      if (!Validate(rawMap, _width, _height)) {
        throw new ArgumentException("Incoming rawMap is corrupt or has not been properly initialized.");
      }
      UnregesterTileEvents();
      Copy(_currMap, rawMap);
      RegesterTileEvents();
      _changedTiles.Clear();
      Commit(true);
    }

    /// <summary>
    /// If tile events are registered, each set queues its tile and raises Changed; the queue is
    /// then cleared, so the reprocess commit carries an empty list.
    /// </summary>
    public virtual void SetCurrentMapData(TData[] mapData) {
      if ((mapData == null) || (mapData.Length != _mapArrLength)) {
        throw new ArgumentException("mapData parameter's length invalid or set to null");
      }

      for (uint i = 0; i < _mapArrLength; i++) {
        _currMap[i].Value = mapData[i];
      }
      _changedTiles.Clear();
      Commit(true);
    }

    public virtual void Commit() {
      Commit(false);
    }

    /// <summary>
    /// Nothing is raised when the queue is empty unless a reprocess is requested; the queue is
    /// emptied either way.
    /// </summary>
    public virtual void Commit(bool reprocessMap) {
      if (_changedTiles.Count > 0 || reprocessMap) {
        OnCommitted(new MapCommittedEventArgs<TData>(_changedTiles.ToArray(), reprocessMap));
      }
      _changedTiles.Clear();
    }

    /// <summary>
    /// Rebuilds the current layout from fresh clones of the original, with the same handler swap
    /// and reprocess commit as SetCurrentMap.
    /// </summary>
    public virtual void Reset() {
      UnregesterTileEvents();
      Copy(_currMap, _originalMap);
      RegesterTileEvents();
      _changedTiles.Clear();
      Commit(true);
    }

    public override bool Equals(object obj) {
      return !ReferenceEquals(null, obj) && (ReferenceEquals(this, obj) || (obj.GetType() == typeof(TileMap<TData>) && Equals((TileMap<TData>)obj)));
    }

    /// <summary>
    /// Only the dimensions go into the hash, which stays consistent with Equals because equal maps
    /// have the same dimensions.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        return (_width.GetHashCode() * 397) ^ _height.GetHashCode();
      }
    }

    public override string ToString() {
      return string.Format("Width: {0}, Height: {1}, Tile Data Type: {2}", _width, _height, typeof(TData).Name);
    }

    /// <summary>
    /// The clone's tiles are new objects, but the copied queue entries still refer to this map's
    /// tiles.
    /// </summary>
    public object Clone() {
      var newInstance = new TileMap<TData>(_width, _height, CloneRawMap(_originalMap));
      newInstance.SetCurrentMap(CloneRawMap(_currMap));
      foreach (var changed in _changedTiles) {
        newInstance._changedTiles.Enqueue(changed);
      }
      return newInstance;
    }

    /// <summary>
    /// Detaches the map from its tiles; subscribers to the map's own events remain.
    /// </summary>
    public void Dispose() {
      if (_disposed) {
        return;
      }

      UnregesterTileEvents();

      _disposed = true;
    }

    /// <summary>
    /// Equal when the dimensions match and every tile in both layouts compares equal by value and
    /// coordinate; a map is always equal to itself.
    /// </summary>
    public bool Equals(TileMap<TData> other) {
      bool retVal = !ReferenceEquals(null, other) && other._width == _width && other._height == _height;
      if (!ReferenceEquals(this, other)) {
        if (retVal) {
          for (uint i = 0; i < _mapArrLength; i++) {
            if (other._originalMap[i] != _originalMap[i] || other._currMap[i] != _currMap[i]) {
              return false;
            }
          }
        }
      }
      return retVal;
    }

    #region Overridable Methods

    protected virtual Tile<TData>[] CloneRawMap(Tile<TData>[] rawMap) {
      var tmp = new Tile<TData>[_mapArrLength];
      Copy(tmp, rawMap);
      return tmp;
    }

    protected virtual TData[] CloneRawMapData(Tile<TData>[] rawMap) {
      var tmp = new TData[_mapArrLength];
      for (uint i = 0; i < _mapArrLength; i++) {
        tmp[i] = rawMap[i].Value;
      }
      return tmp;
    }

    protected virtual void RegesterTileEvents() {
      for (uint i = 0; i < _mapArrLength; i++) {
        _currMap[i].Changed += Tile_Changed;
      }
      _evntsInitized = true;
    }

    /// <summary>
    /// Detaching is skipped when nothing was attached; the flag ends up false either way.
    /// </summary>
    protected virtual void UnregesterTileEvents() {
      if (_evntsInitized) {
        for (uint i = 0; i < _mapArrLength; i++) {
          _currMap[i].Changed -= Tile_Changed;
        }
      }
      _evntsInitized = false;
    }

    #endregion

    #region Events

    protected virtual void OnChanged(TileChangedEventArgs<TData> e) {
      var handler = Changed;
      if (handler != null) {
        handler(this, e);
      }
    }

    protected virtual void OnCommitted(MapCommittedEventArgs<TData> e) {
      var handler = Committed;
      if (handler != null) {
        handler(this, e);
      }
    }

    #endregion

    #region Protected

    /// <summary>
    /// Contains scans the queue linearly using tile equality, so a tile set several times before a
    /// commit is queued once, while Changed is still raised on every set.
    /// </summary>
    protected virtual void Tile_Changed(object sender, TileChangedEventArgs<TData> e) {
      if (!_changedTiles.Contains(e.Tile)) {
        _changedTiles.Enqueue(e.Tile);
      }
      OnChanged(e);
    }

    #endregion
  }
}
