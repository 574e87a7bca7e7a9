using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  /// <summary>
  /// Commands sent from input scripts through the runner, on the shipped data.
  /// </summary>
  public class CommandTests {
    /// <summary>
    /// Two NPCs spawned by CommandSpawnNPC run the course by themselves: the AI volumes make the
    /// Hard one boost ahead and both jump the step, while the idle player is left behind.
    /// </summary>
    [Fact]
    public void SpawnedNPCsRaceOverTheStep() {
      var output = RunnerTests.Run("--mode", "Race", "--frames", "470", "--every", "10", "--input", "assets/inputs/npc-race.txt");
      Assert.EndsWith("exit 0" + Environment.NewLine, output);
      var last = Regex.Matches(output, @"t=470 \[Player: None\] (E\.\d+\.\d+) pos=\(([-\d.]+), [-\d.]+\).* rank=(\d)").Select(m => (X: Decimal.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), Rank: m.Groups[3].Value)).ToList();
      Assert.Equal(2, last.Count);
      Assert.All(last, npc => Assert.True(npc.X > 50));
      Assert.Equal(new[] { "1", "2" }, last.Select(n => n.Rank).OrderBy(r => r));
      Assert.Contains(" state=Jump ", output);
      Assert.Matches(@"t=470 \[Player: 0\] .* alive=False", output);
    }
  }
}
