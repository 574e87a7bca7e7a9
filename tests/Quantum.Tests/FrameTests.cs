/*
 * Takes one frame through the basic entity life cycle: two entities get Transform2D and one also
 * gets a Checkpoint, a two-component filter yields only that entity, and a removed component and a
 * destroyed entity take effect once CommitAllCommands runs.
 */
using Photon.Deterministic;
using Quantum;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  public unsafe class FrameTests {
    [Fact]
    public void EntitiesAndComponentsAreCreatedReadFilteredRemovedAndDestroyed() {
      using var t = new TestFrame();
      var f = t.Frame;
      var a = f.Create();
      var b = f.Create();
      f.Add(a, new Transform2D { Position = new FPVector2(1, 2) });
      f.Add(b, new Transform2D { Position = new FPVector2(3, 4) });
      f.Add(b, new Checkpoint { DistanceToFinish = 5 });

      Assert.Equal(new FPVector2(1, 2), f.Get<Transform2D>(a).Position);
      Assert.True(f.Has<Checkpoint>(b));
      Assert.False(f.Has<Checkpoint>(a));

      var filter = f.Filter<Transform2D, Checkpoint>();
      var found = 0;
      // Counting the matches makes a filter that yields a, or yields b twice, fail the count of 1.
      while (filter.Next(out var e, out var tr, out var cp)) {
        Assert.Equal(b, e);
        Assert.Equal((FP)5, cp.DistanceToFinish);
        found++;
      }
      Assert.Equal(1, found);

      f.Remove<Checkpoint>(b);
      f.Destroy(a);
      f.Unsafe.CommitAllCommands();
      Assert.False(f.Has<Checkpoint>(b));
      Assert.False(f.Exists(a));
      Assert.True(f.Exists(b));
    }
  }
}
