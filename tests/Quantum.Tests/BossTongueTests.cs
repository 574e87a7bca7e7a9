using System;
using System.Linq;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  /// <summary>
  /// The boss's tongue through the shipped data and the runner (assets/inputs/boss-tongue.txt).
  /// </summary>
  public class BossTongueTests {
    [Fact]
    public void TongueHooksTheRunnerAndLetsGoNearTheBoss() {
      var output = RunnerTests.Run("--mode", "BossFight", "--frames", "200", "--every", "1", "--input", "assets/inputs/boss-tongue.txt");
      String Line(Int32 tick, String who) => RunnerTests.Line(output, tick, who);
      Assert.Contains("pos=(8, 3)", Line(141, "FrogmanBossTongue"));
      Assert.Contains("t=165 event PlaySFX EventID=event:/Items/FrogmanBossTongueHit", output);
      Assert.Contains("state=Pulled By Hook", Line(166, "[Player: 0]"));
      Assert.Contains("pos=(6.32581, 2.53952)", Line(192, "FrogmanBossTongue"));
      Assert.DoesNotContain("t=193 FrogmanBossTongue", output);
      Assert.Contains("vel=(4.86557, 1.15128) state=Pulled By Hook", Line(193, "[Player: 0]"));
      Assert.Contains("state=Idle Air", Line(194, "[Player: 0]"));
    }

    /// <summary>
    /// A lost round raises RestartBossFight once when the wait between rounds ends, not again on
    /// every later frame (assets/inputs/boss-fight.txt).
    /// </summary>
    [Fact]
    public void LostRoundRaisesRestartBossFightOnce() {
      var output = RunnerTests.Run("--mode", "BossFight", "--frames", "800", "--every", "800", "--input", "assets/inputs/boss-fight.txt");
      Assert.Equal(new[] { "t=780 event RestartBossFight" }, output.Split('\n').Where(l => l.Contains("event RestartBossFight")).Select(l => l.TrimEnd('\r')));
    }
  }
}
