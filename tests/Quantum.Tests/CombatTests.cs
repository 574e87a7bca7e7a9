using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  /// <summary>
  /// Brawler hits through the shipped data and the runner (assets/inputs/combat-hits.txt).
  /// </summary>
  public class CombatTests {
    static String RunHits(Int32 frames) {
      return RunnerTests.Run("--mode", "Race", "--players", "2", "--character", "Brawler", "--frames", frames.ToString(),
        "--every", "1", "--input", "assets/inputs/combat-hits.txt");
    }

    [Fact]
    public void JabHitsWithHitLagAndFlinch() {
      var output = RunHits(180);
      Assert.Contains("t=142 event OnCharacterDamageUpdate CharacterEntity=E.00046.001 Damage=3", output);
      Assert.Contains("state=Flinch roundsWon=0 hitlag=6", RunnerTests.Line(output, 142));
      // Frozen in hit lag, launched after it, hit again once the jab's hit list is refreshed.
      Assert.Contains("pos=(-45, 0.00002)", RunnerTests.Line(output, 148));
      Assert.Contains("t=153 event OnCharacterDamageUpdate CharacterEntity=E.00046.001 Damage=6", output);
      Assert.Contains("state=Idle", RunnerTests.Line(output, 180));
    }

    /// <summary>
    /// The charge multiplier scales BaseKnockback before the knockback is computed, so a charged
    /// smash launches faster than an uncharged one.
    /// </summary>
    [Fact]
    public void ChargedSmashLaunchesFasterThanUncharged() {
      var output = RunHits(420);
      String LaunchSpeedY(Int32 tick) {
        var match = Regex.Match(RunnerTests.Line(output, tick), @"vel=\(\S+, (\S+)\) state=Launched");
        Assert.True(match.Success, RunnerTests.Line(output, tick));
        return match.Groups[1].Value;
      }
      Assert.Equal("16", LaunchSpeedY(213));
      Assert.Equal("24", LaunchSpeedY(417));
    }
  }
}
