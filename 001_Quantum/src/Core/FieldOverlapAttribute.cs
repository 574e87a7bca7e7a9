/*
 * Defines an attribute that can be placed only on fields and stores one integer offset, which is
 * set by its constructor and then exposed read-only.
 */
namespace Quantum.Core {
  using System;

  [AttributeUsageAttribute(AttributeTargets.Field)]
  public sealed class FieldOverlapAttribute : Attribute {
    private Int32 _offset;
    public Int32 Offset { get { return _offset; } }

    public FieldOverlapAttribute(Int32 offset) { _offset = offset; }
  }
}
