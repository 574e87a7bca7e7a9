namespace Quantum.Core {
  /// <summary>
  /// Stores elements in a fixed array; start and end wrap around its length instead of shifting
  /// items.
  /// </summary>
  public class RingBuffer<T> {
    readonly T[] array;
    
    int start;
    int end;

    readonly int overflowBehaviour;
    
    public int Capacity => default;
    public int Size   { get; private set; }
    public T[] ToArray => default;

    public bool IsFull  => default;
    public bool IsEmpty => default;

    public void Clear() {
    }

    public void PushBack(T item) {
    }

    public void PushFront(T item) {
    }

    public T PopBack() {
      return default;
    }

    public T PopFront() {
      return default;
    }

    public T PeekBack(int offset = 0) {
      return default;
    }

    public T PeekFront(int offset = 0) {
      return default;
    }

    /// <summary>
    /// Moves an index forward by count, wrapping past capacity back towards zero.
    /// </summary>
    static int Increment(int i, int capacity, int count = 1) {
      return default;
    }

    /// <summary>
    /// Moves an index backward by count, wrapping below zero back towards capacity.
    /// </summary>
    static int Decrement(int i, int capacity, int count = 1) {
      return default;
    }
  }
}
