/*
 * Represents one grid cell in a SimplePathFinder search, holding its parent link and A* costs.
 * Each constructor, and each X or Y change, recomputes costs from the parent. The g cost adds 10
 * for a straight step or 14 for a diagonal, plus the tile's resistance. The h cost is ten times
 * the Manhattan distance to the finder's End, and the total is their sum. GetSuccessors expands
 * in-bounds neighbours that pass the finder's open-list, resistance and diagonal rules. Nodes are
 * equal by coordinate alone and ordered by total cost.
 */
using System;
using System.Collections.Generic;
using LansaTo.GameFX.TileMap;

namespace LansaTo.GameFX.PathFinding
{
    public class Node<TData> : IEquatable<Node<TData>>, IComparable<Node<TData>>
        where TData : struct
    {
        /// <summary>
        /// Supplies the map, open-list registry, resistance map, end point and diagonal setting
        /// that cost and successor calculations read.
        /// </summary>
        protected readonly SimplePathFinder<TData> _AStarAlg;
        protected Node<TData> _parent;
        protected Coordinate _coordinate;
        protected uint _hCost;
        protected uint _gCost;
        /// <summary>
        /// Stays zero, as do the g and h costs, for a node built without a parent, because
        /// CalculateCost returns early in that case.
        /// </summary>
        protected uint _tCost;

        public static bool operator ==(Node<TData> left, Node<TData> right) {
            return Object.Equals(left, right);
        }

        public static bool operator !=(Node<TData> left, Node<TData> right) {
            return !Object.Equals(left, right);
        }

        public static bool operator <(Node<TData> left, Node<TData> right) {
            return left.CompareTo(right) < 0;
        }

        public static bool operator <=(Node<TData> left, Node<TData> right) {
            return left.CompareTo(right) <= 0;
        }

        public static bool operator >(Node<TData> left, Node<TData> right) {
            return left.CompareTo(right) > 0;
        }

        public static bool operator >=(Node<TData> left, Node<TData> right) {
            return left.CompareTo(right) >= 0;
        }

        public Node(SimplePathFinder<TData> workingAlg, Node<TData> parentNode, ushort x, ushort y) :
            this(workingAlg, parentNode, new Coordinate(x, y)) {
        }

        public Node(SimplePathFinder<TData> workingAlg, Node<TData> parentNode, Coordinate coordinate) {
            if (workingAlg == null)
                throw new ArgumentNullException("workingAlg");

            _AStarAlg = workingAlg;
            _parent = parentNode;
            _coordinate = coordinate;

            CalculateCost();
        }

        public virtual Node<TData> Parent {
            get { return _parent; }
            set { _parent = value; }
        }

        public uint Heuristic {
            get { return _hCost; }
        }

        public uint MovementCost {
            get { return _gCost; }
        }

        public ulong TotalCost {
            get { return _tCost; }
        }

        public virtual ushort X {
            get { return _coordinate.X; }
            set {
                _coordinate.X = value;
                CalculateCost();
            }
        }

        public virtual ushort Y {
            get { return _coordinate.Y; }
            set {
                _coordinate.Y = value;
                CalculateCost();
            }
        }

        /// <summary>
        /// Any of the eight surrounding cells counts, so (3,3) is adjacent to (4,2) and (2,3) but
        /// not to itself or to (5,3).
        /// </summary>
        public virtual bool IsAjacentTo(Node<TData> other) {
            if (other._coordinate == _coordinate)
                return false;

            for (sbyte y = -1; y <= 1; y++) {
                for (sbyte x = -1; x <= 1; x++) {
                    if ((y != 0 || x != 0) && other.X == (X + x) && other.Y == (Y + y))
                        return true;
                }
            }

            return false;
        }

        public virtual bool IsDiagonalTo(Node<TData> other) {
            return other.X == X - 1 && other.Y == Y - 1 ||
                    other.X == X + 1 && other.Y == Y - 1 ||
                    other.X == X - 1 && other.Y == Y + 1 ||
                    other.X == X + 1 && other.Y == Y + 1;
        }

        public virtual Node<TData>[] GetSuccessors() {
            var stack = new Stack<Node<TData>>();
            Node<TData>[] openList = _AStarAlg.GetOpenListRegestry();
            byte[] resistMap = _AStarAlg.GetResistanceMap();

            for (sbyte y = -1; y <= 1; y++) {
                for (sbyte x = -1; x <= 1; x++) {
                    // The offsets are added as int, so X + x can be -1 at the left or top edge;
                    // that case is rejected here before the cast to ushort.
                    if ((X + x) >= 0 && (X + x) < _AStarAlg.WorkingMap.Width &&
                        (Y + y) >= 0 && (Y + y) < _AStarAlg.WorkingMap.Height) {

                        uint index = TileMap<TData>.IndexOf((ushort)(X + x), (ushort)(Y + y), _AStarAlg.WorkingMap.Width);

                        // A non-null registry entry means this tile already has an open node, and
                        // resistance 255 marks a tile that cannot be entered.
                        if (openList[index] == null && resistMap[index] != 255) {
                            Node<TData> child = new Node<TData>(_AStarAlg, this, (ushort)(X + x), (ushort)(Y + y));

                            if (_AStarAlg.AllowDiagonals || !child.IsDiagonalTo(this)) {
                                // Both checks compare by coordinate, dropping the centre offset
                                // and the cell this node was reached from.
                                if (child != _parent && child != this)
                                    stack.Push(child);
                            }
                        }
                    }
                }
            }

            // ToArray lists the stack from last pushed to first, so successors come out in reverse
            // scan order.
            return stack.ToArray();
        }

        public Coordinate GetCoordinate() {
            return _coordinate;
        }

        public override bool Equals(Object obj) {
            // Only an exact Node<TData> type matches here, so an instance of a derived type is
            // never equal through this overload unless it is the same reference.
            return !ReferenceEquals(null, obj) && (ReferenceEquals(this, obj) || obj.GetType() == typeof(Node<TData>) && Equals((Node<TData>)obj));
        }

        public override int GetHashCode() {
            // Hashes the coordinate only, which keeps hashing consistent with coordinate-only
            // equality.
            return _coordinate.GetHashCode();
        }

        public override string ToString() {
            return string.Format("{0} : {1}", _coordinate.ToString(), TotalCost.ToString());
        }

        public bool Equals(Node<TData> other) {
            return !ReferenceEquals(null, other) && (ReferenceEquals(this, other) || _coordinate == other._coordinate);
        }

        public int CompareTo(Node<TData> other) {
            return (int)(this.TotalCost - other.TotalCost);
        }

        protected virtual void CalculateCost() {
            if (_parent == null)
                return;

            byte[] resistMap = _AStarAlg.GetResistanceMap();

            if (IsDiagonalTo(_parent))
                _gCost = 14;
            else
                _gCost = 10;

            // For example, a diagonal step from a parent with g 20 onto a tile of resistance 3
            // gives g = 20 + 14 + 3 = 37.
            _gCost = _parent._gCost + _gCost + resistMap[TileMap<TData>.IndexOf(this.GetCoordinate(), _AStarAlg.WorkingMap.Width)];

            // With End at (5,2) and this node at (2,4), h = (3 + 2) * 10 = 50, so the total in
            // that example is 87.
            _hCost = (uint)((Math.Abs(_AStarAlg.End.X - X) + Math.Abs(_AStarAlg.End.Y - Y)) * 10);

            _tCost = _gCost + _hCost;
        }
    }
}
