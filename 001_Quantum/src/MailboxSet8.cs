namespace Quantum {
  using Photon.Deterministic;
  using static Photon.Deterministic.Native;

  /// <summary>
  /// This is a "stamp" based implementation of a mailbox for collision queries. Every index in Capacity has a key assigned to it.
  /// Incrementing the current key makes every index previously checked "already checked" again.
  /// Only when an index is checked for the first time the current key gets written to the stamp buffer at the index.
  /// The usual work pattern is: mailbox.StartSearch(), loop over a collider list, mailbox.ShouldCheck(index).
  /// The size of the underlying stamps buffer is the same as the given capactity (1byte for each index), so making the capacity very high (>1000)
  /// might be a too high memory overhead.
  /// If the byte key is at it's maximum value (255) the mailbox needs to be cleared to 0. So this operation is expensive and probably not 
  /// something you should do in the simulation frame. You should be fine resetting the mailbox ever 100 frames or something in the update.
  /// Not tested if it really safe, use with caution.
  /// </summary>
  public class MailboxSet8 {
    byte _key;
    unsafe byte* _set;
    int _capacity;

    public int Capacity => _capacity;
    
    public unsafe MailboxSet8(int capacity, Native.Allocator allocator) {
      _capacity = capacity;
      _set      = (byte*)allocator.AllocAndClear(_capacity);
      _key      = 0;
    }

    public unsafe void Dispose(Native.Allocator allocator) {
      if (_set != null) {
        var ptr = _set; _set = null;
        allocator.Free(ptr);
      }
    }

    /// <summary>
    /// A changed capacity drops all stamps. The new buffer is cleared to 0 and the current key is
    /// kept.
    /// </summary>
    public unsafe void SetCapactiy(int capacity, Native.Allocator allocator) {
      if (_capacity != capacity)
      {
        if (_set != null)
        {
          allocator.Free(_set);
        }

        _capacity = capacity;
        _set = (byte*)allocator.AllocAndClear(_capacity);
      }
    }

    public unsafe void StartSearch() {
      // Stamps are bytes, so after key 255 they are all reset to 0 and the key restarts at 1. Key
      // 0 is never used for a search because it would match every cleared stamp.
      if (_key == byte.MaxValue) {
        Native.Utils.Clear(_set, _capacity);
        _key = 1;
      } else {
        _key++;
      }
    }

    public bool AlreadyChecked(int index) {
      return !ShouldCheck(index);
    }

    /// <summary>
    /// StartSearch must run before the first call. The initial key 0 equals every cleared stamp, so
    /// otherwise nothing would be reported as new. Each index returns true at most once per search.
    /// </summary>
    public unsafe bool ShouldCheck(int index) {
      Assert.Check((uint)index < (uint)_capacity);
      if (_set[index] != _key) {
        _set[index] = _key;
        return true;
      }
      return false;
    }
  }
}
