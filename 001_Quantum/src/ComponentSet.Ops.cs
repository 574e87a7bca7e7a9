/*
 * A bitset of component type ids, where id i is bit i % BITS_PER_BLOCK of block i /
 * BITS_PER_BLOCK. The set tests combine blocks 0 to 3 word by word, so entity masks can be matched
 * against filter sets without looping over ids.
 */
namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;

  public unsafe partial struct ComponentSet : IEquatable<ComponentSet> {
    public Boolean IsEmpty {
      get {
        return (_set[0] | _set[1] | _set[2] | _set[3]) == 0;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Boolean IsSet(Int32 index) {
      // The index must be below BLOCK_COUNT * BITS_PER_BLOCK.
      return (_set[index / BITS_PER_BLOCK] & (1UL << (index % BITS_PER_BLOCK))) != 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Add(Int32 index) {
      _set[index / BITS_PER_BLOCK] |= 1UL << (index % BITS_PER_BLOCK);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Remove(Int32 index) {
      // Removing an id that is not set leaves the set unchanged.
      _set[index / BITS_PER_BLOCK] &= ~(1UL << (index % BITS_PER_BLOCK));
    }

    /// <summary>
    /// True when every component of other is also in this set.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Boolean IsSupersetOf(in ComponentSet other) {
      // Each block passes when (this & other) == other. For example, this 1011 and other 0011 give
      // true, but other 0100 gives false. An empty other is contained in every set.
      return (_set[0] & other._set[0]) == other._set[0]
          && (_set[1] & other._set[1]) == other._set[1]
          && (_set[2] & other._set[2]) == other._set[2]
          && (_set[3] & other._set[3]) == other._set[3];
    }

    /// <summary>
    /// True when the two sets share at least one component.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Boolean Overlaps(ComponentSet other) {
      // If either set is empty, this is false.
      return ((_set[0] & other._set[0]) | (_set[1] & other._set[1]) | (_set[2] & other._set[2]) | (_set[3] & other._set[3])) != 0;
    }

    public Boolean Equals(ComponentSet other) {
      return _set[0] == other._set[0] && _set[1] == other._set[1] && _set[2] == other._set[2] && _set[3] == other._set[3];
    }

    public override Int32 GetHashCode() {
      var hash = 17;
      for (Int32 i = 0; i < BLOCK_COUNT; ++i) {
        // Equal sets give equal hashes, which matches Equals.
        hash = hash * 31 + _set[i].GetHashCode();
      }
      return hash;
    }
  }
}
