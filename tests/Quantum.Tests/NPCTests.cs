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
    /// through the start) and wins the match
    /// (assets/inputs/npc-laps.txt).
    /// </summary>
    [Fact]
    public void NPCRunsThreeLapsAndWinsTheLapsRace() {
      var output = RunnerTests.Run("--mode", "LapsRace", "--players", "1", "--frames", "2100", "--every", "50", "--input", "assets/inputs/npc-laps.txt");
      Assert.Equal(new[] { "t=172", "t=748", "t=1306", "t=1865" }, Regex.Matches(output, @"(t=\d+) event OnLapFinished \S+ CharacterEntity=E\.00047\.001").Select(m => m.Groups[1].Value));
      Assert.Contains("t=1865 event NotifyRaceEnd", output);
      Assert.Contains("t=2045 event NotifyMatchFinished", output);
      Assert.Matches(@"t=2100 \[Player: None\] E\.00047\.001 .* roundsWon=3 .* laps=3 ", output);
      Assert.Matches(@"t=2100 \[Player: 0\] E\.00045\.001 .* roundsWon=0 .* laps=0 ", output);
    }
  }
}
