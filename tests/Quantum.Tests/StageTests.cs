using Xunit;

namespace Quantum.Tests {
  public class StageTests {
    [Fact]
    public void StageScriptRunsTheStageFlowAndRunBehaviours() {
      var output = RunnerTests.Run("--mode", "Testing", "--spawn", "Shelf", "--frames", "300", "--every", "10", "--input", "assets/inputs/stage.txt");
      Xunit.Assert.Contains("exit 0", output);
      Xunit.Assert.Contains("Switch on, reward 50", output);
      Xunit.Assert.Matches(@"Switch \S+ pos=\(44, 14\) state=Active edge=False animation=False aiVolumeDisabled=True", output);
      Xunit.Assert.Matches(@"event GameEntityVisibilityChanged GameEntity=\S+ Visible=False", output);
      Xunit.Assert.Contains("timeline StageFrameTime=", output);
      Xunit.Assert.Contains("event PlaySFX EventID=GlassBreak", output);
      Xunit.Assert.Contains("event PlayCameraShake", output);
      Xunit.Assert.Matches(@"t=180 Glass \S+ pos=\(50, 12\) state=Broken", output);
      Xunit.Assert.Matches(@"t=270 Glass \S+ pos=\(50, 12\) state=Intact", output);
      Xunit.Assert.Contains("event PlayCharacterFootstepSFX", output);
      Xunit.Assert.Contains("event SetSFXParameter EventID=Run ParameterID=Intensity", output);
      Xunit.Assert.Contains("event PlaySFX EventID=Bump", output);
      Xunit.Assert.Contains("event StopSFX EventID=Run", output);
      Xunit.Assert.Contains("VOEvent=Taunt", output);
      Xunit.Assert.Matches(@"animator \S+ blendX=1 weights=\(0.5, 1, 0, 0, 0\) subClips=0", output);
    }
  }
}
