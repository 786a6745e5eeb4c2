/*
 * Thrown when a path search ends without reaching its end tile.
 */
using System;

namespace LansaTo.GameFX.PathFinding {
  public sealed class PathNotFoundException : ApplicationException {
    public PathNotFoundException() {}
  }
}
