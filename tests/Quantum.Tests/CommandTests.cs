using System;
using System.IO;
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
    /// Two NPCs spawned by CommandSpawnNPC before loading finishes run the course by the AI volumes: they
    /// stop under the ledge, jump onto the ledge and the platform and run back left along it; the
    /// blastzone following them knocks out the player left at the step and the Easy NPC, and the Hard one
    /// wins (assets/inputs/npc-race.txt).
    /// </summary>
    [Fact]
    public void SpawnedNPCsTurnBackOnThePlatformAndTheHardOneWins() {
      var output = RunnerTests.Run("--mode", "Race", "--frames", "780", "--every", "20", "--input", "assets/inputs/npc-race.txt");
      Assert.Equal(2, Regex.Matches(output, @"t=560 \[Player: None\] E\.000(47|49)\.001 pos=\(-[\d.]+, 6\.?\d*\) vel=\(-20, 0\) .* facing=-1").Count);
      Assert.Equal(new[] { "E.00045.001", "E.00047.001" }, Regex.Matches(output, @"t=581 event OnCharacterKnockOut Entity=(\S+)").Select(m => m.Groups[1].Value));
      Assert.Contains("t=581 event NotifyRaceEnd", output);
      Assert.Contains("t=761 event NotifyMatchFinished", output);
      Assert.Matches(@"t=780 \[Player: None\] E\.00049\.001 .* roundsWon=1 rank=1 alive=True", output);
    }

    /// <summary>
    /// Over two rounds an NPC set back by CommandApplyPosition is left behind and knocked out by the
    /// blastzone, the next round's NPCs run right again and the Hard NPC wins the match
    /// (assets/inputs/npc-rounds.txt).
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

    /// <summary>
    /// CommandAttackEntity on a target without Combat (the map's item box E.00022.001) does nothing,
    /// and the next command of the same tick still runs.
    /// </summary>
    [Fact]
    public void AttackOnAnEntityWithoutCombatDoesNothingAndTheTickGoesOn() {
      var script = Path.GetTempFileName();
      File.WriteAllLines(script, new[] {
        "190 0 CommandEquipItem EntityRef=E.00046.001 ItemHash=Rocket",
        "200 0 CommandAttackEntity AttackHash=Rocket InstigatorRef=E.00046.001 TargetRef=E.00022.001",
        "200 1 CommandChangeEnergyBarAmount Entity=E.00046.001 EnergyAmountToChange=40 Operation=Add",
      });
      var output = RunnerTests.Run("--mode", "Race", "--players", "2", "--frames", "201", "--input", script);
      File.Delete(script);
      Assert.DoesNotContain("EXCEPTION", output);
      Assert.Contains("t=201 event OnEnergyBarUpdate Entity=E.00046.001 EnergyAmount=40", output);
    }
  }
}
