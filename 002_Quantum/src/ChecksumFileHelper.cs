/*
 * Reinterprets the bits of an unsigned 64-bit checksum as a signed long, with no range conversion.
 */
using System;

namespace Quantum {
  public static unsafe class ChecksumFileHelper {
    public static Int64 UlongToLong(UInt64 value) {
      return *(Int64*)&value;
    }
  }
}
