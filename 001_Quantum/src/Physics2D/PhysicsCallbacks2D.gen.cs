/*
 * Keeps a growable buffer of physics hits, either in per-frame temporary memory or in allocator
 * memory, as chosen by the mode passed at construction. Add appends a hit and doubles the buffer
 * when it is full, copying the old hits across. Sort orders hits by squared distance to a point,
 * and SortCastDistance orders them by normalized cast distance; both use an in-place quicksort.
 * Free releases memory only for persistent collections.
 */
using Photon.Deterministic;
using Quantum.Core;

namespace Quantum.Physics2D
{
  public unsafe struct HitCollection
  {
    internal enum Modes
    {
      None,
      Temp,
      Persistent
    }

    private Modes _mode;
    private Hit* _hits;
    private int _count;
    private int _capacity;

    public int Count { get { return _count; }
        internal set { 
            // The unsigned cast makes negative values fail as well, so Count stays within
            // 0..capacity.
            Assert.Check((uint)value <= _capacity);
            _count = value; 
        } 
    }

    public Hit this[int index] {
      get {
        // The same unsigned cast rejects negative indices with a single comparison.
        if ((uint)index >= (uint)_count) {
          throw new System.IndexOutOfRangeException($"Index: {index}, Count: {_count}");
        }
        return _hits[index];
      }
    }

    public Hit* HitsBuffer
    {
        get
        {
            return _hits;
        }
    }

    internal HitCollection(int capacity, Modes mode, FrameContext context)
    {
      // Capacity must be positive so that doubling it in Add always grows the buffer.
      Assert.Check(capacity > 0);
      _count = 0;
      _mode = mode;
      _capacity = capacity;
      if (_mode == Modes.Temp)
      {
        _hits = (Hit*)context.TempAllocateAndClear(_capacity * sizeof(Hit), 8);
      }
      else
      {
        _hits = (Hit*)context.Allocator.AllocAndClear(_capacity * sizeof(Hit));
      }
    }

    public void Sort(FPVector2 point)
    {
      if (_count > 1)
      {
        for (int i = 0; i < _count; ++i)
        {
          // Stores the squared distance as a raw fixed-point long, so the sort compares integers
          // without taking square roots.
          _hits[i].sqrDistance = (point - _hits[i].Point).SqrMagnitude.RawValue;
        }
        QuickSort(_hits, 0, _count-1);
      }
    }

    public void SortCastDistance()
    {
      if (_count > 1)
      {
        QuickSortCastDistance(_hits, 0, _count - 1);
      }
    }

    public void Free(Photon.Deterministic.Native.Allocator allocator)
    {
      if (_mode == Modes.Persistent)
      {
        if (_hits != null)
        {
          allocator.Free(_hits);
          _hits = null;
        }
        _capacity = 0;
        _count = 0;
      }
    }

    public void Add(Hit hit, FrameContext context)
    {
      // For example, with capacity 4 the fifth Add reallocates to 8 and copies the four existing
      // hits before storing the new one.
      if (_count == _capacity)
      {
        ExpandCapacity(_capacity * 2, context);
      }
      _hits[_count++] = hit;
    }

    void ExpandCapacity(int newCapacity, FrameContext context)
    {
      Assert.Check(newCapacity > _capacity);
      Hit* buffer;
      if (_mode == Modes.Temp)
      {
        buffer = (Hit*)context.TempAllocateAndClear(newCapacity * sizeof(Hit), 8);
      }
      else
      {
        buffer = (Hit*)context.Allocator.AllocAndClear(newCapacity * sizeof(Hit));
      }

      Photon.Deterministic.Native.Utils.Copy(buffer, _hits, sizeof(Hit) * _capacity);
      // Temporary blocks are not freed one by one; only blocks from the allocator are returned
      // here.
      if (_mode != Modes.Temp)
      {
        context.Allocator.Free(_hits);
      }
      _hits = buffer;
      _capacity = newCapacity;
    }

    private void QuickSort(Hit* A, int lo, int hi)
    {
      if (lo < hi)
      {
        // Lomuto partition: distances [5,2,8,3] with pivot 3 become [2,3,8,5], with the pivot at
        // index 1, and then each side is sorted recursively.
        long pivot = A[hi].sqrDistance;   
        var i = lo;    // place for swapping  

        for (int j = lo; j < hi; j++)
        {
          if (A[j].sqrDistance < pivot)
          {
            Hit t = A[i];
            A[i] = A[j];
            A[j] = t;
            i = i + 1;
          }
        }

        Hit tt = A[i];
        A[i] = A[hi];
        A[hi] = tt;
        
        var p = i;

        QuickSort(A, lo, p - 1);
        QuickSort(A, p + 1, hi);
      }
    }

    private void QuickSortCastDistance(Hit* hit, int lo, int hi)
    {
      if (lo >= hi)
      {
        return;
      }

      // Uses the same partition scheme, keyed on normalized cast distance instead of squared
      // distance.
      FP pivot = hit[hi].CastDistanceNormalized;
      // place for swapping  
      int i = lo;

        for (int j = lo; j < hi; j++)
        {
          if (hit[j].CastDistanceNormalized < pivot)
          {
            Hit t = hit[i];
            hit[i] = hit[j];
            hit[j] = t;
            i++;
          }
        }

        Hit tt = hit[i];
        hit[i] = hit[hi];
        hit[hi] = tt;

        var p = i;

      QuickSortCastDistance(hit, lo, p - 1);
      QuickSortCastDistance(hit, p + 1, hi);
    }
  }
}
