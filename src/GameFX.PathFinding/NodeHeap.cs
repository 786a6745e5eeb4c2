using System;
using System.Collections.Generic;

namespace LansaTo.GameFX.PathFinding {
  /// <summary>
  /// Binary min-heap stored from index 1; slot 0 is never used, so the children of i are 2i and
  /// 2i+1 and its parent is i/2. _lastIndex is both the count and the last filled slot.
  /// </summary>
  public sealed class NodeHeap<TData> where TData : struct {
    private Node<TData>[] _heap;
    private uint _lastIndex;

    public NodeHeap() {
      _heap = new Node<TData>[8912];
    }

    public NodeHeap(uint initialCapacity) {
      _heap = new Node<TData>[initialCapacity];
    }

    public NodeHeap(IEnumerable<Node<TData>> nodesToAdd) : this() {
      Add(nodesToAdd);
    }

    public NodeHeap(uint initialCapacity, IEnumerable<Node<TData>> nodesToAdd) : this(initialCapacity) {
      Add(nodesToAdd);
    }

    public long Count {
      get { return _lastIndex; }
    }

    public void Add(Node<TData> n) {
      //increment index and resize if we (will) need to
      if (++_lastIndex >= _heap.LongLength) {
        // Doubling keeps appends cheap on average; the default 8912 slots grow to 17824.
        Array.Resize(ref _heap, _heap.Length*2);
      }
      _heap[_lastIndex] = n;
      SiftUp(_lastIndex);
    }

    public void Add(IEnumerable<Node<TData>> nodesToAdd) {
      foreach (var n in nodesToAdd) {
        Add(n);
      }
    }

    /// <summary>
    /// Linear scan that returns 0 when the node is absent, since 0 is never a filled slot.
    /// </summary>
    [Obsolete("This method should be avoided.")]
    public uint IndexOf(Node<TData> n) {
      for (uint i = 1; i <= _lastIndex; i++) {
        if (_heap[i] == n) {
          return i;
        }
      }
      return 0;
    }

    public Node<TData> NodeAt(uint index) {
      return _heap[index];
    }

    /// <summary>
    /// The last node takes the removed slot, then order is restored in whichever direction that
    /// node needs.
    /// </summary>
    public void RemoveAt(uint index) {
      if (index > _lastIndex) {
        throw new ArgumentOutOfRangeException("index");
      }

      SwapNode(index, _lastIndex); // switch the last index with the one we need to remove
      _heap[_lastIndex--] = null; // ...and finally remove it
      SiftDown(index); // organize the heap.
      // When the removed node was the last one, index now exceeds _lastIndex and nothing is left
      // to sift.
      if (index <= _lastIndex) {
        SiftUp(index); // the moved node may also be smaller than its new parent.
      }
    }

    /// <summary>
    /// On an empty heap RemoveAt(1) throws ArgumentOutOfRangeException.
    /// </summary>
    public Node<TData> RemoveFirst() {
      var retVal = _heap[1]; // first heap element is at index 1
      RemoveAt(1); // first heap element is at index 1; remove it.
      return retVal;
    }

    public override string ToString() {
      return _lastIndex.ToString();
    }

    private void SiftDown(uint index) {
      uint i = index*2; // index of left child
      if (i > _lastIndex) {return;}

      // For index 3 the children are 6 and 7. When i equals _lastIndex there is no right child, so
      // i + 1 must not be read.
      if (_heap[i] < _heap[index] || (i != _lastIndex && _heap[i + 1] < _heap[index])) {
        if (i != _lastIndex && _heap[i + 1] < _heap[i]) {
          // choose the 'smallest' (lowest f, w/ highest priority) of the two
          // children; check if this is the last index first though.
          SwapNode(++i, index);
        }
        else {
          SwapNode(i, index);
        }
        SiftDown(i); //recursive
      }
    }

    private void SiftUp(uint index) {
      if (index == 1) {
        return; // this is the highest priority
      }

      uint i = index/2; //divide index by 2 to get parent index.

      //swap w/ parent if needed.
      if (_heap[i] > _heap[index]) {
        SwapNode(i, index);
        SiftUp(i); //another recursion
      }
    }

    private void SwapNode(uint ia, uint ib) {
      var tmp = _heap[ia];
      _heap[ia] = _heap[ib];
      _heap[ib] = tmp;
    }
  }
}
