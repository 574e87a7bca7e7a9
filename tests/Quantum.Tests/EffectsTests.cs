/*
 * Runs the Race mode with the Brawler on one effects script and the FreezeRayTutorial mode on
 * another, then searches the runner's text output for event and view lines at given ticks. VFX
 * ids, tints and object names appear in that output as hashes, so the expected strings are built
 * with HashString.StringToHash.
 */
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  /// <summary>
  /// The effect behaviours through the shipped data (assets/effects.json) and the two effects scripts.
  /// </summary>
  public class EffectsTests {
    [Fact]
    public void EffectsScriptsShowEachBehaviour() {
      // The view lines checked all fall on multiples of 10, matching --every 10, while event lines
      // carry the tick on which they fire.
      var hits = RunnerTests.Run("--mode", "Race", "--players", "2", "--character", "Brawler", "--frames", "420", "--every", "10", "--input", "assets/inputs/effects-brawler.txt");
      var jabHit = HashString.StringToHash("Jab Hit");
      Assert.Contains($"t=142 event PlayVFX VFXID={jabHit} Entity=E.00046.001", hits);           // SimpleHurt's group on the jab
      Assert.Contains("t=150 view E.00046.001 blendX=0 weights=(1, 0, 0, 0, 0) subClips=-1 shake=0.2", hits);
      Assert.Contains($"t=174 event StopVFX VFXID={jabHit} EntityIndex=46", hits);              // stun over
      Assert.Contains("subClips=0 speeds=(1, 0.59999, 0, 0, 0)", hits);                          // run clip at speed / 20
      Assert.Contains($"t=230 view E.00046.001 blendX=1 weights=(0.5, 1, 0, 0, 0) subClips=0 tints=(0, {HashString.StringToHash("Boost")}, 0, 0)", hits);
      var flag = HashString.StringToHash("Flag");
      Assert.Contains($"t=330 view E.00046.001 blendX=0 weights=(1, 0, 0, 0, 0) subClips=-1 objects=({flag}=True) slots=({flag}@1)", hits);
      Assert.Contains("t=391 event ClearSlots EntityIndex=46", hits);

      // At tick 207 the freeze run swaps the Hurt VFX for Ice, and at tick 810 StopAllVFX leaves a
      // view line without tints or shake.
      var freeze = RunnerTests.Run("--mode", "FreezeRayTutorial", "--players", "2", "--frames", "820", "--every", "10", "--input", "assets/inputs/effects-freeze.txt");
      Assert.Contains($"t=207 event StopVFX VFXID={HashString.StringToHash("Hurt")} EntityIndex=47", freeze);
      Assert.Contains($"t=207 event PlayVFX VFXID={HashString.StringToHash("Ice")} Entity=E.00047.001", freeze);
      Assert.Contains($"t=210 view E.00047.001 blendX=0 weights=(1, 0, 0, 0, 0) subClips=-1 tints=(0, 0, {HashString.StringToHash("Frozen")}, 0) shake=0.25", freeze);
      Assert.Contains("t=810 event StopAllVFX EntityIndex=47", freeze);
      // Removing carriage returns lets the trailing "\n" match under either line ending.
      Assert.Contains("t=810 view E.00047.001 blendX=0 weights=(0.5, 1, 0, 0, 0) subClips=0\n", freeze.Replace("\r", ""));  // tint and shake stopped
    }
  }
}
