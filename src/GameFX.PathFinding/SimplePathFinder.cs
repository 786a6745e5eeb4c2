/*
 * Keeps a per-tile resistance byte array in step with a TileMap and searches between a start node
 * and an end node to build a path of coordinates. Each resistance comes from looking up the tile's
 * value in a dictionary, and the map's Changed and Committed events refresh one entry or the whole
 * array. Any change that can alter the route sets _updated, so the next GetFullPath or GetNextMove
 * searches again; otherwise the cached path is returned. Start and End must both be set before a
 * path is requested, and Dispose detaches the map handlers.
 */
using System;
using System.Collections.Generic;
using LansaTo.GameFX.TileMap;

namespace LansaTo.GameFX.PathFinding {
  public class SimplePathFinder<TData> : IDisposable where TData : struct {
    protected readonly TileMap<TData> _map;
    /// <summary>
    /// Maps tile values to resistance bytes; values missing from it get 0 in _resMap.
    /// </summary>
    protected readonly Dictionary<TData, byte> _resDict;
    /// <summary>
    /// One resistance per tile in row-major order, at index y*width+x, the same layout as
    /// TileMap.IndexOf.
    /// </summary>
    protected readonly byte[] _resMap;
    /// <summary>
    /// Same row-major layout as _resMap; during FindPath it holds the latest successor created for
    /// each tile, and it is all null between searches.
    /// </summary>
    protected readonly Node<TData>[] _olReg;
    protected Node<TData> _start;
    protected Node<TData> _end;
    protected bool _allowDiag;
    /// <summary>
    /// Set by any change that can alter the path; only a successful GetFullPath clears it.
    /// </summary>
    protected bool _updated;
    /// <summary>
    /// Cached path, ordered from end back to start.
    /// </summary>
    protected Coordinate[] _currPath;
    protected uint _currPathIndex;
    private bool _disposed;

    #region Private methods

    /// <summary>
    /// Refreshes the resistance of just the changed tile and forces a new search.
    /// </summary>
    protected virtual void WorkingMap_Changed(object sender, TileChangedEventArgs<TData> e) {
      UpdateResistanceMap(e.Tile);
      _updated = true;
    }

    /// <summary>
    /// A reprocess commit rebuilds the whole resistance array; otherwise only the tiles listed in
    /// the event are refreshed.
    /// </summary>
    protected virtual void WorkingMap_Committed(object sender, MapCommittedEventArgs<TData> e) {
      if (e.Reprocess) {
        UpdateResistanceMap();
      }
      else {
        foreach (var changedTile in e.GetChangedTiles()) {
          UpdateResistanceMap(changedTile);
        }
      }
      _updated = true;
    }

    #endregion

    /// <summary>
    /// Both arrays are sized width*height to mirror the map, and _updated starts true so the first
    /// path request runs a search.
    /// </summary>
    public SimplePathFinder(TileMap<TData> workingMap) {
      if (workingMap == null) {
        throw new ArgumentNullException("workingMap");
      }
      _map = workingMap;
      _resDict = new Dictionary<TData, byte>();
      _resMap = new byte[workingMap.Width * workingMap.Height];
      _olReg = new Node<TData>[workingMap.Width * workingMap.Height];
      _map.Changed += WorkingMap_Changed;
      _map.Committed += WorkingMap_Committed;
      _updated = true;
    }

    /// <summary>
    /// Replaces the empty dictionary from the chained constructor with a copy of the given one, so
    /// later edits to the caller's dictionary do not reach it; a null argument keeps the empty
    /// dictionary.
    /// </summary>
    public SimplePathFinder(TileMap<TData> workingMap, IDictionary<TData, byte> resistanceDictionary) : this(workingMap) {
      if (resistanceDictionary != null) {
        _resDict = new Dictionary<TData, byte>(resistanceDictionary);
        UpdateResistanceMap();
      }
    }

    public SimplePathFinder(TileMap<TData> workingMap, IDictionary<TData, byte> resistanceDictionary, Coordinate startPos, Coordinate endPos)
      : this(workingMap, resistanceDictionary) {
      Start = startPos;
      End = endPos;
    }

    public virtual bool AllowDiagonals {
      get { return _allowDiag; }
      set {
        _updated = true;
        _allowDiag = value;
      }
    }

    public TileMap<TData> WorkingMap {
      get { return _map; }
    }

    /// <summary>
    /// The getter sets _updated because the caller receives the live dictionary and may edit it;
    /// the next search rebuilds the resistance array.
    /// </summary>
    public virtual Dictionary<TData, byte> ResistanceDictionary {
      get {
        _updated = true;
        return _resDict;
      }
    }

    // Start and end must be set.
    public virtual Coordinate Start {
      get { return _start.GetCoordinate(); }
      // Only upper bounds are checked because the coordinate parts are unsigned: on a 10x10 map
      // X=10 throws and X=9 is accepted. Each set creates a fresh node with no parent.
      set {
        _updated = true;
        if (value.X >= _map.Width || value.Y >= _map.Height) {
          throw new ArgumentOutOfRangeException("Start", "Coordinate outside bounds of map.");
        }
        _start = new Node<TData>(this, null, value);
      }
    }

    public virtual Coordinate End {
      get { return _end.GetCoordinate(); }
      set {
        _updated = true;
        if (value.X >= _map.Width || value.Y >= _map.Height) {
          throw new ArgumentOutOfRangeException("End", "Coordinate outside bounds of map.");
        }
        _end = new Node<TData>(this, null, value);
      }
    }

    /// <summary>
    /// After a new search the index resets, and each call moves one step further from the start end
    /// of the reversed path. For a path stored as [end, b, a, start], with upper bound 3, calls
    /// return a, then b, then end, and keep returning end once the index reaches the length. A
    /// one-entry path always returns that entry.
    /// </summary>
    public virtual Coordinate GetNextMove() {
      if (_updated) {
        GetFullPath();
        _currPathIndex = 0;
      }

      if (++_currPathIndex == _currPath.Length) {
        _currPathIndex--;
      }

      return _currPath[_currPath.Length == 1 ? 0 : _currPath.GetUpperBound(0) - _currPathIndex];
    }

    /// <summary>
    /// Walks parent links back from _end and queues each coordinate, so the array runs from end to
    /// start.
    /// </summary>
    public virtual Coordinate[] GetFullPath() {
      if (!_updated) {
        return _currPath;
      }

      if (_start == null || _end == null) {
        throw new InvalidOperationException("Start and/or end Node is null.");
      }

      // The whole resistance array is rebuilt before every search because the dictionary may have
      // been edited through ResistanceDictionary.
      UpdateResistanceMap();
      FindPath();

      var curr = _end;
      var tmp = new Queue<Coordinate>();

      while (true) {
        tmp.Enqueue(curr.GetCoordinate());
        var parent = curr.Parent;
        
        if (parent == null) {
          break;
        }

        curr = parent;
      }

      // A lone entry means FindPath never gave _end a parent; that result is accepted only when
      // start and end compare equal.
      if (tmp.Count == 1 && _start != _end) {
        throw new PathNotFoundException();
      }

      _currPath = tmp.ToArray();
      _updated = false;
      return _currPath;
    }

    /// <summary>
    /// Returns the live array, which has been cleared to nulls whenever FindPath is not running.
    /// </summary>
    public Node<TData>[] GetOpenListRegestry() {
      return _olReg;
    }

    public byte[] GetResistanceMap() {
      return _resMap;
    }

    public override string ToString() {
      return string.Format("Start: {0}, End: {1}", _start.GetCoordinate().ToString(), _end.GetCoordinate().ToString());
    }

    /// <summary>
    /// Calls after the first do nothing; the map itself is not disposed.
    /// </summary>
    public void Dispose() {
      if (_disposed) {
        return;
      }

      _map.Changed -= WorkingMap_Changed;
      _map.Committed -= WorkingMap_Committed;

      _disposed = true;
    }

    #region Protected

    /// <summary>
    /// Nodes leave the heap smallest first. _end's parent is reset first, so a failed search cannot
    /// leave a chain from an earlier search in place.
    /// </summary>
    protected virtual void FindPath() {
      // init
      var openList = new NodeHeap<TData>();
      _end.Parent = null;
      openList.Add(_start);
      while (openList.Count > 0) {
        var curr = openList.RemoveFirst();
        // The removed node may be a separate successor instance that compares equal to _end, so
        // its parent is copied onto _end, which GetFullPath walks. If the heap empties first, _end
        // keeps a null parent.
        if (curr == _end) {
          _end.Parent = curr.Parent;
          break;
        }
        var succ = curr.GetSuccessors();
        foreach (var t in succ) {
          openList.Add(t);
          _olReg[TileMap<TData>.IndexOf(t.GetCoordinate(), _map.Width)] = t;
        }
      }
      // Clears the registry so the next search starts with it empty.
      Array.Clear(_olReg, 0, _olReg.Length);
    }

    // we can initialize/update the whole map here w/o any checks for
    // changed tiles because this only is called by the constructor,
    // updating the map and a new search (the dictionary may have changed).
    protected virtual void UpdateResistanceMap() {
      var map = _map.GetCurrentMapData();
      for (uint i = 0; i < map.LongLength; i++) {
        // TryGetValue writes straight into the array slot and sets it to 0 when the value has no
        // entry, so unknown tile values get zero resistance.
        _resDict.TryGetValue(map[i], out _resMap[i]);
      }
    }

    // we always know the changed tile's coordinate so I figure elminating
    // the overhead of having to specify a coordinate to update a simgle
    // tile is preferable to the unlimited re-inits/updates in terms of
    // performance of the map.
    protected virtual void UpdateResistanceMap(Tile<TData> tile) {
      // Updates only the slot at y*width+x; on a 10-wide map, tile (3,2) updates index 23.
      _resDict.TryGetValue(tile.Value, out _resMap[TileMap<TData>.IndexOf(tile.GetCoordinate(), _map.Width)]);
    }

    #endregion
  }
}
