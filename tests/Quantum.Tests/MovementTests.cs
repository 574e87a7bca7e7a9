using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  public class MovementTests {
    // The movement states through the shipped data: the two movement scripts show each behaviour's effect.
    [Fact]
    public void MovementScriptsShowEachBehaviour() {
      var air = RunnerTests.Run("--mode", "Race", "--frames", "520", "--every", "2", "--input", "assets/inputs/movement-air.txt");
      Assert.Contains("vel=(15.6001, 0) state=Dash", air);                          // dash burst along the facing
      Assert.Matches(@"state=Dash .* rot=340", air);                               // leaning into it
      Assert.Contains("vel=(-4.86548, 10.93555) state=Leap", air);                // impulse, air control
      Assert.Matches(@"vel=\(-5, -10\) state=Leap .* rot=15\s", air);          // impulse stopped, lean
      Assert.Contains("vel=(0, -25) state=Dive", air);                              // fast fall
      Assert.Matches(@"vel=\(0, -10\) state=Dive .* rot=47\.98828", air);         // stopped, spinning
      Assert.Contains("vel=(0, -5) state=Wall Slide", air);                         // wall found, braking
      Assert.Contains("t=478 view E.00045.001 blendX=0 weights=(0, 1, 0, 0, 0)", air);  // hook launch: the air clip
      Assert.EndsWith("exit 0\n", air.Replace("\r", ""));

      var ledge = RunnerTests.Run("--mode", "Race", "--frames", "980", "--every", "2", "--input", "assets/inputs/movement-ledge.txt");
      Assert.Contains("t=456 [Player: 0] E.00045.001 pos=(35.55, 1.39999) vel=(0, 0) state=Edge Grab", ledge);
      Assert.Matches(@"state=Edge Release .* rot=333\.00233", ledge);             // let go, tumbling
      Assert.Contains("vel=(0, 7.20238) state=Ledge Climb", ledge);                 // climb motion
      Assert.Contains("t=598 [Player: 0] E.00045.001 pos=(36.44986, 3.00002) vel=(0, 0) state=Idle", ledge);
      Assert.Matches(@"vel=\(8\.68477, -8\.68478\) state=Slide .* rootRot=-11\.99683", ledge);
      Assert.Matches(@"vel=\(13\.63332, -13\.63333\) state=Slide .* rootRot=-44\.99988", ledge);
      Assert.Contains("t=779 event PlayVFX", ledge);                                // slope surf
      Assert.Contains("vel=(4.77425, 1.48537) state=Idle Air", ledge);              // stepping over the wall's top
      Assert.EndsWith("exit 0\n", ledge.Replace("\r", ""));
    }
  }
}
