namespace Quantum {
  using System;

  /// <summary>
  /// A fixed-size UTF-16 string stored in frame data; compares against raw bytes of another string.
  /// </summary>
  public unsafe interface IQString {
    Int32 CompareOrdinal(Byte* bytes, UInt16 byteCount);
  }

  /// <summary>
  /// A fixed-size UTF-8 string stored in frame data; compares against raw bytes of another string.
  /// </summary>
  public unsafe interface IQStringUtf8 {
    Int32 CompareOrdinal(Byte* bytes, UInt16 byteCount);
  }
}
