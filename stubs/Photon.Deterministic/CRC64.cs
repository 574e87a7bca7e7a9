// Stand-in for the deterministic library: CRC-64 with the ECMA-182 polynomial (MSB first, no
// reflection, no final xor), so Calculate(Calculate(c, a), b) equals the CRC over a then b.
using System;

namespace Photon.Deterministic {
  public static unsafe class CRC64 {
    const UInt64 Polynomial = 0x42F0E1EBA9EA3693UL;
    static readonly UInt64[] Table = CreateTable();

    static UInt64[] CreateTable() {
      var table = new UInt64[256];
      for (Int32 i = 0; i < 256; ++i) {
        UInt64 crc = (UInt64)i << 56;
        for (Int32 bit = 0; bit < 8; ++bit) {
          crc = (crc & 0x8000000000000000UL) != 0 ? (crc << 1) ^ Polynomial : crc << 1;
        }
        table[i] = crc;
      }
      return table;
    }

    public static UInt64 Calculate(UInt64 crc, void* data, Int32 length) {
      var bytes = (Byte*)data;
      for (Int32 i = 0; i < length; ++i) {
        crc = Table[(Byte)(crc >> 56) ^ bytes[i]] ^ (crc << 8);
      }
      return crc;
    }
  }
}
