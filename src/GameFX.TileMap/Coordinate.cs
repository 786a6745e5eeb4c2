/*
 * A pair of unsigned 16-bit positions, X and Y, that are equal when both fields match; the
 * operators and both Equals overloads rest on Equals(Coordinate).
 */
using System;

namespace LansaTo.GameFX.TileMap {
  public struct Coordinate : IEquatable<Coordinate> {
    public ushort X;
    public ushort Y;

    public static bool operator ==(Coordinate left, Coordinate right) {
      return left.Equals(right);
    }

    public static bool operator !=(Coordinate left, Coordinate right) {
      return !left.Equals(right);
    }

    public Coordinate(ushort x, ushort y) {
      X = x;
      Y = y;
    }

    public override bool Equals(object obj) {
      // Only a boxed Coordinate can match; any other type, and null, is unequal.
      return !ReferenceEquals(null, obj) && obj.GetType() == typeof(Coordinate) && Equals((Coordinate)obj);
    }

    public override int GetHashCode() {
      unchecked {
        // For X=1, Y=2 this gives (1*397)^2 = 399.
        return (X.GetHashCode() * 397) ^ Y.GetHashCode();
      }
    }

    public override string ToString() {
      return string.Format("X: {0}, Y: {1}", X.ToString(), Y.ToString());
    }

    public bool Equals(Coordinate other) {
      return other.X == X && other.Y == Y;
    }
  }
}
