/*
 * A single map cell holding a coordinate and a value, raising Changed whenever its value is set. A
 * tile is unusable until Initialize runs, either from a constructor or by a direct call, and
 * almost every member calls CheckInit and throws before that. Initialization is allowed once.
 * Dispose drops every Changed handler and marks the tile uninitialized, after which Initialize
 * also throws. Equality compares value and coordinate, and Clone builds a new initialized tile
 * with the same pair but no handlers.
 */
using System;

namespace LansaTo.GameFX.TileMap {
  public class Tile<TData> : IEquatable<Tile<TData>>, ICloneable, IDisposable where TData : struct {
    /// <summary>
    /// Built once in Initialize and reused for every Changed event this tile raises.
    /// </summary>
    protected TileChangedEventArgs<TData> _eventArgs;
    protected Coordinate _coordinate;
    protected bool _initialized;
    protected TData _value;
    private bool _disposed;

    public static bool operator ==(Tile<TData> left, Tile<TData> right) {
      return Equals(left, right);
    }

    public static bool operator !=(Tile<TData> left, Tile<TData> right) {
      return !Equals(left, right);
    }

    public event EventHandler<TileChangedEventArgs<TData>> Changed;

    /// <summary>
    /// Leaves the tile uninitialized; Initialize must be called before anything else.
    /// </summary>
    public Tile() {}

    public Tile(ushort x, ushort y, TData value) {
      Initialize(x, y, value);
    }

    public Tile(Coordinate c, TData value)
      : this(c.X, c.Y, value) {}

    public virtual TData Value {
      get {
        CheckInit();
        return _value;
      }

      // Raises Changed on every set, even when the new value equals the old one.
      set {
        CheckInit();
        _value = value;
        OnChanged(_eventArgs);
      }
    }

    public virtual ushort X {
      get {
        CheckInit();
        return _coordinate.X;
      }
    }

    public virtual ushort Y {
      get {
        CheckInit();
        return _coordinate.Y;
      }
    }

    public virtual Coordinate GetCoordinate() {
      CheckInit();
      return _coordinate;
    }

    public virtual void Initialize(ushort x, ushort y, TData value) {
      Initialize(new Coordinate(x, y), value);
    }

    public virtual void Initialize(Coordinate c, TData value) {
      if (_disposed) {
        throw new InvalidOperationException("Tile has been disposed.");
      }
      if (_initialized) {
        throw new InvalidOperationException("Tile already initialized.");
      }
      _coordinate = c;
      _value = value;
      _eventArgs = new TileChangedEventArgs<TData>(this);
      _initialized = true;
    }

    public override bool Equals(object obj) {
      CheckInit();
      // The exact-type check means an instance of a subclass matches only by reference.
      return !ReferenceEquals(null, obj) && (ReferenceEquals(this, obj) || (obj.GetType() == typeof(Tile<TData>) && Equals((Tile<TData>)obj)));
    }

    public override int GetHashCode() {
      CheckInit();
      unchecked {
        int hashCode = _value.GetHashCode();
        hashCode = (hashCode * 397) ^ _coordinate.GetHashCode();
        // _initialized is always true at this point, because CheckInit has passed.
        hashCode = (hashCode * 397) ^ _initialized.GetHashCode();
        return hashCode;
      }
    }

    public override string ToString() {
      CheckInit();
      return string.Format("Coordinate: {0}, Value: {1}", _coordinate, _value);
    }

    public bool Equals(Tile<TData> other) {
      CheckInit();
      return !ReferenceEquals(null, other) && (ReferenceEquals(this, other) || (Equals(other._value, _value) && other._coordinate.Equals(_coordinate) && other._initialized.Equals(_initialized)));
    }

    public virtual object Clone() {
      CheckInit();
      return new Tile<TData>(_coordinate.X, _coordinate.Y, _value);
    }

    public void Dispose() {
      Changed = null;
      _initialized = false;
      _disposed = true;
    }

    protected virtual void OnChanged(TileChangedEventArgs<TData> e) {
      var handler = Changed;
      if (handler != null) {
        handler(this, e);
      }
    }

    protected virtual void CheckInit() {
      if (!_initialized) {
        throw new InvalidOperationException("Tile not initialized.");
      }
    }
  }
}
