namespace Quantum.Collections {
  using System.Runtime.InteropServices;

  /// <summary>
  /// Fixed layout: a 4-byte value offset followed by the hash collection at byte 4.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  unsafe struct QDictionaryInternal {
    [FieldOffset(0)]  public int _valueOffset;
    [FieldOffset(4)]  public QHashCollection _collection;
  }
}
