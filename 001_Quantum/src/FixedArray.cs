namespace Quantum {
  using System;
  using System.Reflection;
  using System.Runtime.CompilerServices;

  public static class FixedArray {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    unsafe public static void Serialize<T>(FixedArray<T> array, FrameSerializer serializer, FrameSerializer.Delegate itemSerializer) where T : unmanaged {
      // Items are visited in index order, and the delegate reads or writes each one in place
      // through its pointer.
      for (int i = 0; i < array.Length; i++) {
        itemSerializer((void*)array.GetPointer(i), serializer);
      }
    }
  }

  /// <summary>
  /// Pointer to a native array of structs on some heap.
  /// </summary>
  public readonly unsafe struct FixedArray<T> : IEquatable<FixedArray<T>> where T : unmanaged {
    /// <summary>
    /// The pointer to the first item or null when uninitialized.
    /// </summary>
    public readonly byte* Buffer;
    
    /// <summary>
    /// The byte stride per item in the array. Can be padded.
    /// </summary>
    public readonly int Stride;

    /// <summary>
    /// The readonly number of items in this array. Use to get bound checks working.
    /// </summary>
    public readonly int Length;

    /// <summary>
    /// Creates a new fixed array.
    /// </summary>
    /// <param name="buffer">The pointer to the first item.</param>
    /// <param name="stride">In bytes, must be sizeof(T)</param>
    /// <param name="length">Number of items.</param>
    public FixedArray(byte* buffer, int stride, int length) {
      // Stride has to equal sizeof(T), because GetPointerNoChecks steps by Stride while callers
      // read through T*.
      Assert.Check(sizeof(T) == stride);
      Buffer = buffer;
      Stride = stride;
      Length = length;
    }

    /// <summary>
    /// The item by reference, with the same checks as <see cref="GetPointer"/>.
    /// </summary>
    public ref T this[Int32 index] => ref *GetPointer(index);

    /// <summary>
    /// Returns a untagged pointer to the array item.
    /// </summary>
    /// <exception cref="NullReferenceException">When <see cref="Buffer"/> is null.</exception>
    /// <exception cref="IndexOutOfRangeException">When out of bounds.</exception>
    public T* GetPointer(Int32 index) {
      // The null check comes before the bounds check. A default FixedArray has a null Buffer and
      // Length 0.
      if ((UInt64)Buffer == 0) {
        throw new NullReferenceException();
      }
      // The unsigned cast rejects negatives and indices ≥ Length in one test, for example -1
      // becomes 4294967295.
      if ((UInt32)index >= Length) {
        throw new IndexOutOfRangeException();
      }

      return GetPointerNoChecks(index);
    }

    /// <summary>
    /// Returns a untagged pointer to the array item, but no bounds checks at all.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal T* GetPointerNoChecks(Int32 index) {
      // Byte offset is Stride * index, so a stride of 12 and index 3 give 36 bytes.
      return (T*)(Buffer + (Stride * index));
    }

    /// <summary>
    /// Hash and equality use only the buffer address. Two arrays are equal when they share Buffer,
    /// whatever their contents, Stride or Length.
    /// </summary>
    public override int GetHashCode() {
      return (UInt64)Buffer == 0 ? 0 : ((IntPtr)Buffer).GetHashCode();
    }

    /// <inheritdoc />
    public bool Equals(FixedArray<T> other) {
      return Buffer == other.Buffer;
    }

    /// <inheritdoc />
    public override bool Equals(object obj) {
      return obj is FixedArray<T> other && Buffer == other.Buffer;
    }
  }
}
