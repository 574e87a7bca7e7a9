using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  public class ItemTests {
    static String[] Lines(String output, String text) => output.Split('\n').Where(l => l.Contains(text)).ToArray();

    /// <summary>
    /// Each item tutorial through the shipped data and its input script: the item is picked up and
    /// used on player 1 and completes the section's goals, or, in the restart script, player 1's
    /// golden hook on player 0 restarts the freeze-ray section.
    /// </summary>
    [Theory]
    [InlineData("FreezeRayTutorial", "item-freeze-ray.txt", "state=Frozen", "MechanicTutorialCompleted")]
    [InlineData("GoldenHookTutorial", "item-golden-hook.txt", "state=Pulled By Hook", "MechanicTutorialCompleted")]
    [InlineData("RocketTutorial", "item-rocket.txt", "state=Hurt", "MechanicTutorialCompleted")]
    [InlineData("FireBallTutorial", "item-fireball.txt", "VOEvent=Burn", "MechanicTutorialCompleted")]
    [InlineData("ShockwaveTutorial", "item-shockwave.txt", "state=Hurt", "MechanicTutorialCompleted")]
    [InlineData("CratesAndBombsTutorial", "item-crates-and-bombs.txt", "state=Launch", "MechanicTutorialCompleted")]
    [InlineData("FreezeRayTutorial", "item-restart.txt", "state=Pulled By Hook", "RestartTutorialSection")]
    public void ItemTutorialEndsThroughItsItem(String mode, String script, String effect, String end) {
      var output = RunnerTests.Run("--mode", mode, "--players", "2", "--frames", "330", "--every", "5", "--input", "assets/inputs/" + script);
      Assert.EndsWith("exit 0" + Environment.NewLine, output);
      Assert.Contains(effect, output);
      Assert.Single(Lines(output, "event " + end));
      Assert.Single(Lines(output, "event MechanicTutorialCompleted").Concat(Lines(output, "event RestartTutorialSection")));
      Assert.Contains("SectionCompleted=True", output);
    }

    /// <summary>
    /// Laser_Behaviour keeps the rotation in degrees (wrapped to [0, 360)) and starts it at
    /// InitialRotation as given, so a laser set to 90 starts at 90.
    /// </summary>
    [Fact]
    public void LaserStartsAtItsInitialRotationInDegrees() {
      var output = RunnerTests.Run("--mode", "FireBallTutorial", "--players", "2", "--frames", "190", "--every", "5", "--input", "assets/inputs/item-laser.txt");
      var first = Lines(output, " Laser ").First();
      var rotation = Double.Parse(first.Substring(first.IndexOf("rot=") + 4).Split(' ')[0], CultureInfo.InvariantCulture);
      // Spawned at t=185 with InitialRotation 90, turning left at 57 degrees a second.
      Assert.InRange(rotation, 85, 90);
    }

    /// <summary>
    /// The laser redirects the thrown fireball at 25 + 5 = 30, under its maximum of 40:
    /// Redirect_Behaviour compares only the new speed against the cap.
    /// </summary>
    [Fact]
    public void RedirectedFireBallGetsInitialSpeedPlusOneIncrease() {
      var output = RunnerTests.Run("--mode", "FireBallTutorial", "--players", "2", "--frames", "210", "--every", "10", "--input", "assets/inputs/item-laser.txt");
      Assert.Contains("vel=(14.99588, 25.98312)", RunnerTests.Line(output, 210, "FireBall"));
    }

    /// <summary>
    /// An NPC holds the InviciDrill it picked up (t=234) while no runner is 6 to 10 ahead of it, and
    /// fires it once it has turned right with the idle player 9.3 ahead (assets/inputs/npc-item.txt).
    /// </summary>
    [Fact]
    public void NPCFiresItsDrillOnlyAtARunnerInRange() {
      var output = RunnerTests.Run("--mode", "LapsRace", "--players", "1", "--frames", "720", "--every", "10", "--input", "assets/inputs/npc-item.txt");
      Assert.Single(Lines(output, "t=234 event OnPickupItem Entity=E.00047.001"));
      Assert.Equal(new[] { "t=715" }, Lines(output, "event OnDropItem Entity=E.00047.001").Select(l => l.Split(' ')[0]));
      Assert.Contains("state=Drill", RunnerTests.Line(output, 720, "[Player: None]"));
    }
  }
}
