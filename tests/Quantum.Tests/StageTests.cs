/*
 * Checks the runner's printed trace for two tutorial stages played from input files, and that a
 * zero-weight reward choice is never picked. Each run goes through RunnerTests.Run, which calls
 * the runner's Main from the repository root. Relative paths such as assets/inputs/stage.txt
 * therefore resolve there, and the returned text ends with the exit status that the asserts look
 * for.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Quantum.Tests {
  public class StageTests {
    [Fact]
    public void StageScriptsRunTheStageFlowRunAndGoalBehaviours() {
      // Expected lines hold exact ticks, positions and states, so any change to stage behaviour,
      // input timing or print format changes them.
      var output = RunnerTests.Run("--mode", "RaceTutorial", "--frames", "760", "--every", "20", "--input", "assets/inputs/stage.txt");
      Xunit.Assert.Contains("exit 0", output);
      Xunit.Assert.Contains("Switch on, reward 50", output);
      Xunit.Assert.Matches(@"t=600 \[Player: 0\] \S+ pos=\(45.59264, 9\) .* focus=\(44.42625, 9.80608\)", output);
      Xunit.Assert.Matches(@"t=620 Switch \S+ pos=\(44, 12\) state=Active edge=False animation=False aiVolumeDisabled=True", output);
      Xunit.Assert.Matches(@"event GameEntityVisibilityChanged GameEntity=\S+ Visible=False", output);
      Xunit.Assert.Contains("t=600 timeline StageFrameTime=7.99805 (was 575.85938)", output);
      Xunit.Assert.Contains("blastzone on {TopLeft=(-62, 32) BottomRight=(62, -2)}", output);
      Xunit.Assert.Contains("t=608 event PlaySFX EventID=GlassBreak", output);
      Xunit.Assert.Contains("t=608 event PlayCameraShake", output);
      Xunit.Assert.Matches(@"t=620 Glass \S+ pos=\(50, 10\) state=Broken", output);
      Xunit.Assert.Matches(@"t=700 Glass \S+ pos=\(50, 10\) state=Intact", output);
      Xunit.Assert.Contains("event PlayCharacterFootstepSFX", output);
      Xunit.Assert.Contains("event SetSFXParameter EventID=Run ParameterID=Intensity", output);
      Xunit.Assert.Contains("t=640 event PlaySFX EventID=Bump", output);
      Xunit.Assert.Contains("t=680 event StopSFX EventID=Run", output);
      Xunit.Assert.Contains("t=680 event NotifyVOCharacterEvent", output);
      Xunit.Assert.Matches(@"view \S+ blendX=1 weights=\(0.5, 1, 0, 0, 0\) subClips=0", output);
      Xunit.Assert.Matches(@"t=680 view \S+ blendX=0 weights=\(1, 0, 0, 0, 0\) subClips=-1", output);

      // A second run, of BuildingSpeedTutorial with its own input, checks that the goal completes
      // at its tick.
      var goal = RunnerTests.Run("--mode", "BuildingSpeedTutorial", "--frames", "600", "--every", "50", "--input", "assets/inputs/stage-goal.txt");
      Xunit.Assert.Contains("t=561 event MechanicTutorialCompleted", goal);
      Xunit.Assert.Contains("SectionCompleted=True", goal);
    }

    /// <summary>
    /// The random point is drawn from 1..total, so a zero-weight element is never picked: with
    /// the switch's weights set to 0 (reward 10) and 1 (reward 50), reward 10 never comes up
    /// (seeds 0 to 3).
    /// </summary>
    [Fact]
    public void ZeroWeightElementIsNeverPicked() {
      // A fresh folder named by a GUID, so concurrent or left-over runs never share it.
      var dir = Path.Combine(Path.GetTempPath(), "stage-weights-" + Guid.NewGuid().ToString("N"));
      var root = RunnerTests.RepositoryRoot();
      try {
        Directory.CreateDirectory(dir);
        // Only top-level JSON files are copied; stage.json is edited on the way, and the rest are
        // copied unchanged.
        foreach (var file in Directory.GetFiles(Path.Combine(root, "assets"), "*.json")) {
          var text = File.ReadAllText(file);
          if (Path.GetFileName(file) == "stage.json") {
            // The group keeps the text up to the weight, so only the digit after it changes; ${1}
            // rather than $1 stops the following 0 from being read as part of the group number, as
            // $10.
            text = Regex.Replace(text, @"(""ID"": ""Small"",\s*""Weight"": )1", "${1}0");
            text = Regex.Replace(text, @"(""ID"": ""Big"",\s*""Weight"": )3", "${1}1");
          }
          File.WriteAllText(Path.Combine(dir, Path.GetFileName(file)), text);
        }
        // With Small's weight at 0, Big is the only element with weight left, so each of four
        // seeds must print reward 50.
        for (var seed = 0; seed < 4; ++seed) {
          // --assets points at the edited copies, while the input path still resolves against the
          // repository root.
          var output = RunnerTests.Run("--mode", "RaceTutorial", "--frames", "600", "--every", "600", "--seed", seed.ToString(), "--assets", dir, "--input", "assets/inputs/stage.txt");
          Xunit.Assert.Contains("Switch on, reward 50", output);
        }
      } finally {
        // The folder is deleted recursively in finally, even when an assertion fails.
        Directory.Delete(dir, true);
      }
    }
  }
}
