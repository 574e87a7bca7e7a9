using Quantum;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  public class ChecksumTests {
    static ulong ChecksumOf(params long[] values) {
      var stream = new FrameChecksumerBitStream();
      for (int i = 0; i < values.Length; i++) {
        var v = values[i];
        stream.Serialize(ref v);
      }
      return stream.Checksum;
    }

    [Fact]
    public void SameDataGivesSameChecksumAndOrderMatters() {
      Assert.Equal(ChecksumOf(1, 2, 3), ChecksumOf(1, 2, 3));
      Assert.NotEqual(ChecksumOf(1, 2, 3), ChecksumOf(3, 2, 1));
    }
  }
}
