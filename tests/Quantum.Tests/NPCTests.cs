using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  /// <summary>
  /// NPCs steered by the map's AI volumes, run through the runner on the shipped data.
  /// </summary>
  public class NPCTests {
    /// <summary>
    /// A Hard NPC goes three times round the LapsRace loop by itself (ledge, platform, drop, turn back
    /// through the start), on the last lap after firing its drill at the player standing before the ledge
    /// and sliding past the ledge's right end, and wins the match (assets/inputs/npc-laps.txt).
    /// </summary>
    [Fact]
    public void NPCRunsThreeLapsAndWinsTheLapsRace() {
      var output = RunnerTests.Run("--mode", "LapsRace", "--players", "1", "--frames", "2200", "--every", "50", "--input", "assets/inputs/npc-laps.txt");
      Assert.Contains("t=1483 event OnDropItem Entity=E.00047.001", output);
      Assert.Equal(new[] { "t=172", "t=764", "t=1356", "t=1938" }, Regex.Matches(output, @"(t=\d+) event OnLapFinished \S+ CharacterEntity=E\.00047\.001").Select(m => m.Groups[1].Value));
      Assert.Contains("t=1938 event NotifyRaceEnd", output);
      Assert.Contains("t=2118 event NotifyMatchFinished", output);
      Assert.Matches(@"t=2200 \[Player: None\] E\.00047\.001 .* roundsWon=3 .* laps=3 ", output);
      Assert.Matches(@"t=2200 \[Player: 0\] E\.00045\.001 pos=\(11\.25801, 0\) .* roundsWon=0 .* laps=0 ", output);
    }
  }
}
