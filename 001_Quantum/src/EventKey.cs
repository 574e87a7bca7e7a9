/*
 * Immutable key made of a tick, an event id and a hash, compared field by field so it can serve as
 * a dictionary or set key.
 */
namespace Quantum
{
  using System;


  /// <summary>
  /// Uniquely identifies an event by ID, tick and a custom defined hash value (can be 0).
  /// </summary>
  public readonly struct EventKey : IEquatable<EventKey>
  {
    public readonly Int32 Tick;
    public readonly Int32 Id;
    public readonly Int32 Hash;

    public EventKey(Int32 tick, Int32 id, Int32 hash)
    {
      Tick = tick;
      Id = id;
      Hash = hash;
    }

    public override String ToString()
    {
      return $"{nameof(Tick)}: {Tick}, {nameof(Id)}: {Id}, {nameof(Hash)}: {Hash}";
    }

    public bool Equals(EventKey other)
    {
      // All three fields must match, so two events with the same tick and id but different hashes
      // are distinct keys.
      return Tick == other.Tick && 
             Id == other.Id && 
             Hash == other.Hash;
    }

    public override Int32 GetHashCode()
    {
      return HashCodeUtils.CombineHashCodes(Tick, Id, Hash);
    }

    public override Boolean Equals(Object obj)
    {
      return obj is EventKey e && Equals(e);
    }
  }
}
