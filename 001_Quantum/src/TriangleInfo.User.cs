/*
 * Identifies a triangle by an index and a many flag. The index is stored shifted up by one, so a
 * zeroed value reads as index -1. Equality and hashing compare both stored fields.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using System;
  using System.Runtime;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public partial struct TriangleReference : IEquatable<TriangleReference>
  {
    public const int SIZE = 8;
    public const int ALIGNMENT = 4;

    [FieldOffset(0)]
    private Int32 _index;

    [FieldOffset(4)]
    private Int32 _many;

    public TriangleReference(Int32 index, Boolean isMany)
    {
      // Because index + 1 is stored, new TriangleReference(0, false) stores 1 and
      // default(TriangleReference) reports Index -1.
      _index = index + 1;
      _many = isMany ? 1 : 0;
    }

    public Int32 Index => _index - 1;

    public bool Equals(TriangleReference other)
    {
      return _index == other._index && _many == other._many;
    }

    public override bool Equals(object obj)
    {
      return obj is TriangleReference other && Equals(other);
    }

    public override int GetHashCode()
    {
      // The hash mixes the stored, shifted index with the 0-or-1 many flag.
      return (_index * 397) ^ _many;
    }

    public static bool operator == (TriangleReference a, TriangleReference b)
    {
      return a._index == b._index && a._many == b._many;
    }

    public static bool operator != (TriangleReference a, TriangleReference b)
    {
      return !(a == b);
    }
  }
}
