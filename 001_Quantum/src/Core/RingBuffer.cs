/*
 * Provides a fixed-capacity double-ended queue over one array, with items pushed and popped at
 * both the front and the back. Because start equals end both when empty and when full, Size is
 * what tells those two states apart. Pushing into a full buffer either throws or first pops the
 * item at the opposite end, depending on overflowBehaviour. Popping resets the vacated slot to
 * default so the array stops referencing the item.
 */
namespace Quantum.Core {
  public class RingBuffer<T> {
    readonly T[] array;
    
    /// <summary>
    /// start is the slot of the front item and end is the slot just past the back item; both wrap
    /// modulo Capacity.
    /// </summary>
    int start;
    int end;

    readonly int overflowBehaviour;

    /// <summary>
    /// overflowBehaviour 0 throws when pushing into a full buffer; any other value drops the item
    /// at the opposite end to make room.
    /// </summary>
    public RingBuffer(int capacity, int overflowBehaviour = 0) {
      array = new T[capacity];
      this.overflowBehaviour = overflowBehaviour;
    }
    
    public int Capacity => array.Length;
    public int Size   { get; private set; }
    public T[] ToArray {
      get {
        var result = new T[Size];
        for (int i = 0; i < Size; ++i) {
          // Items are read in front-to-back order. Example: with capacity 4, start 3 and i 2, the
          // slot is (3 + 2) % 4 = 1.
          result[i] = array[Increment(start, Capacity, i)];
        }
        return result;
      }
    }

    public bool IsFull  => Size == Capacity;
    public bool IsEmpty => Size == 0;

    public void Clear() {
      System.Array.Clear(array, 0, array.Length);
      start = 0;
      end   = 0;
      Size  = 0;
    }

    public void PushBack(T item) {
      if (IsFull) {
        if (overflowBehaviour == 0) {
          throw new System.InvalidOperationException("RingBuffer is full");
        }
        PopFront();
      }
      array[end] = item;
      end = Increment(end, Capacity);
      Size++;
    }

    public void PushFront(T item) {
      if (IsFull) {
        if (overflowBehaviour == 0) {
          throw new System.InvalidOperationException("RingBuffer is full");
        }
        PopBack();
      }
      start = Decrement(start, Capacity);
      array[start] = item;
      Size++;
    }

    public T PopBack() {
      if (IsEmpty) {
        throw new System.InvalidOperationException("RingBuffer is empty");
      }
      end = Decrement(end, Capacity);
      var item = array[end];
      array[end] = default;
      Size--;
      return item;
    }

    public T PopFront() {
      if (IsEmpty) {
        throw new System.InvalidOperationException("RingBuffer is empty");
      }
      var item = array[start];
      array[start] = default;
      start = Increment(start, Capacity);
      Size--;
      return item;
    }

    public T PeekBack(int offset = 0) {
      // The unsigned cast also rejects negative offsets, since they become large values.
      if ((uint)offset >= (uint)Size) {
        throw new System.IndexOutOfRangeException();
      }
      // end is one past the last item, hence offset + 1. Example: capacity 4, end 0, offset 0
      // gives ((0 - 1) % 4 + 4) % 4 = 3.
      return array[Decrement(end, Capacity, offset + 1)];
    }

    public T PeekFront(int offset = 0) {
      if ((uint)offset >= (uint)Size) {
        throw new System.IndexOutOfRangeException();
      }
      return array[Increment(start, Capacity, offset)];
    }

    static int Increment(int i, int capacity, int count = 1) {
      return (i + count) % capacity;
    }

    static int Decrement(int i, int capacity, int count = 1) {
      // C# % keeps the sign of the dividend, so capacity is added before the second modulo to
      // bring a negative result back into 0..capacity-1.
      return ((i - count) % capacity + capacity) % capacity;
    }
  }
}
