using System;
using System.Linq;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  /// <summary>
  /// The Sprinter's ground and jump states through the shipped data and the runner
  /// (assets/inputs/ground-jump.txt).
  /// </summary>
  public class GroundStatesTests {
    [Fact]
    public void GroundAndJumpStatesFollowSpeedStickAndJumpButton() {
      var output = RunnerTests.Run("--mode", "Race", "--character", "Sprinter", "--frames", "400", "--every", "1",
        "--input", "assets/inputs/ground-jump.txt");
      String Line(Int32 tick) => RunnerTests.Line(output, tick);
      Assert.Contains("vel=(0, 0) state=Jump Anticipation", Line(131));
      Assert.Contains("vel=(0, 14) state=Ground Jump ", Line(132));
      // Let go in the anticipation: the short jump; let go in the jump: the jump stopped.
      Assert.Contains("vel=(0, 10) state=Ground Jump ", Line(172));
      Assert.Contains("vel=(0, -1.87451) state=Ground Jump ", Line(206));
      Assert.Contains("vel=(-3.33325, 14) state=Ground Jump Back ", Line(232));
      Assert.DoesNotContain("facing=", Line(232));
      Assert.Contains("state=Run ", Line(274));
      Assert.Contains("vel=(20, 0) state=Run Turn ", Line(331));
      Assert.EndsWith("facing=-1", Line(331));
      Assert.Contains("state=Idle ", Line(359));
      Assert.Contains("state=Run ", Line(363));
      Assert.Contains("state=Idle ", Line(385));
    }
  }
}
