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
    /// Two NPCs spawned by CommandSpawnNPC before loading finishes run the course by themselves: the
    /// AI volumes make the Hard one boost ahead and both jump the step, where the player, not jumping, stops.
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
      Assert.Matches(@"t=470 \[Player: 0\] \S+ pos=\(35\.59999, .* rank=3 alive=True", output);
    }

    /// <summary>
    /// Over two rounds an NPC left behind is knocked out by the blastzone, the next round's NPCs run
    /// right again and the Hard NPC wins the match (assets/inputs/npc-rounds.txt).
    /// </summary>
    [Fact]
    public void NPCLeftBehindIsKnockedOutAndTheMatchEnds() {
      var output = RunnerTests.Run("--mode", "Race", "--rounds", "2", "--frames", "860", "--every", "20", "--input", "assets/inputs/npc-rounds.txt");
      Assert.Equal(new[] { "t=320", "t=664" }, Regex.Matches(output, @"(t=\d+) event OnCharacterKnockOut Entity=E\.00047\.001").Select(m => m.Groups[1].Value));
      Assert.Contains("t=440 event RoundStart", output);
      Assert.Matches(@"t=560 \[Player: None\] E\.00047\.001 pos=\S+ \S+ vel=\(20, 0\)", output);
      Assert.Contains("t=664 event NotifyRaceEnd", output);
      Assert.Contains("t=844 event NotifyMatchFinished", output);
      Assert.Matches(@"t=860 \[Player: None\] E\.00049\.001 .* roundsWon=2 rank=1 alive=True", output);
    }
  }
}
