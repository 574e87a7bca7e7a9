/*
 * Builds 2D physics scenes from a Map of static colliders and steps them with the game's
 * PhysicsSystem2D, checking falling and resting, body collisions, triggers, linecasts, a distance
 * joint and sleeping. World creates the map and one shared material, a TestFrame whose gravity and
 * all-layers collision matrix are set in its config callback, puts the map into the frame's
 * globals and initialises each system. Add creates dynamic bodies on that material, and Step hands
 * the world's systems to TestFrame.Step. The probe systems only count signals: their Schedule
 * returns the handle unchanged, and each test opts its entity in with SetCallbacks.
 */
using System;
using System.Linq;
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using Quantum.Physics2D;
using Quantum.Prototypes;
using Quantum.Task;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  public unsafe class Physics2DTests {
    sealed class TriggerProbe : SystemBase, ISignalOnTrigger2D {
      /// <summary>
      /// Counts every trigger signal, so a body staying inside the trigger would keep raising it.
      /// </summary>
      public Int32 Count;
      public void OnTrigger2D(Frame f, TriggerInfo2D info) => Count++;
      protected override TaskHandle Schedule(Frame f, TaskHandle taskHandle) => taskHandle;
    }

    sealed class CollisionProbe : SystemBase, ISignalOnCollisionEnter2D, ISignalOnCollisionExit2D {
      /// <summary>
      /// One count per enter and per exit signal. The collision test expects exactly one of each.
      /// </summary>
      public Int32 Enter, Exit;
      public void OnCollisionEnter2D(Frame f, CollisionInfo2D info) => Enter++;
      public void OnCollisionExit2D(Frame f, ExitInfo2D info) => Exit++;
      protected override TaskHandle Schedule(Frame f, TaskHandle taskHandle) => taskHandle;
    }

    /// <summary>
    /// A frame on a map of static 2D colliders, stepped as QuantumGame.OnSimulate steps it with the
    /// game's PhysicsSystem2D.
    /// </summary>
    sealed class World : IDisposable {
      public readonly TestFrame T;
      public readonly Frame F;
      public readonly PhysicsMaterial Material;
      readonly SystemBase[] _systems;

      public World(MapStaticCollider2D[] statics, FPVector2 gravity, FP restitution = default, SystemBase extra = null, Action<PhysicsCommon.Config> configure = null) {
        for (Int32 i = 0; i < statics.Length; ++i) {
          // Each static's data carries its own position in StaticColliders2D.
          statics[i].StaticData.ColliderIndex = i;
        }
        var map  = new Map { Guid = new AssetGuid(3), StaticColliders2D = statics };
        // Guid 2 is the material StaticBox refers to, so static and dynamic colliders share this
        // material and its restitution.
        Material = new PhysicsMaterial { Guid = new AssetGuid(2), Restitution = restitution };
        // The physics system comes first, so a probe gets RuntimeIndex 1.
        _systems = extra == null ? new SystemBase[] { new PhysicsSystem2D() } : new SystemBase[] { new PhysicsSystem2D(), extra };
        T = new TestFrame(new AssetObject[] { map, Material }, _systems, c => {
          c.Physics.Gravity     = new FPVector3(gravity.X, gravity.Y, 0);
          // -1 has every bit set, so each of the LAYER_COUNT layers collides with all layers.
          c.Physics.LayerMatrix = Enumerable.Repeat(-1, PhysicsSceneSettings.LAYER_COUNT).ToArray();
          configure?.Invoke(c.Physics);
        });
        F = T.Frame;
        // The map is installed before OnInit runs, so the systems start with the statics in place.
        F.Global->Map = map;
        for (Int32 i = 0; i < _systems.Length; ++i) {
          _systems[i].RuntimeIndex = i;
          _systems[i].OnInit(F);
        }
      }

      public EntityRef Add(FPVector2 position, Shape2D shape) {
        var e = F.Create();
        F.Add(e, new Transform2D { Position = position });
        F.Add(e, PhysicsCollider2D.Create(F, shape, Material));
        var b = default(PhysicsBody2D);
        // Drag and angular drag are zeroed, so no damping blurs the tests' velocity and position
        // figures.
        new PhysicsBody2D_Prototype { Version = PhysicsBody2D_Prototype.BODY_PROTOTYPE_VERSION, Drag = 0, AngularDrag = 0 }.Materialize(F, ref b);
        F.Add(e, b);
        return e;
      }

      public void Step(Int32 frames) => T.Step(_systems, frames);

      public FPVector2 Pos(EntityRef e) => F.Get<Transform2D>(e).Position;
      public PhysicsBody2D* Body(EntityRef e) => F.Unsafe.GetPointer<PhysicsBody2D>(e);

      public void Dispose() => T.Dispose();
    }

    /// <summary>
    /// Extents are half sizes: (10, 0.5) at the origin gives a 20 × 1 box whose top is at y = 0.5.
    /// </summary>
    static MapStaticCollider2D StaticBox(FPVector2 position, FPVector2 extents, Boolean trigger = false) {
      return new MapStaticCollider2D {
        Position        = position,
        ShapeType       = Shape2DType.Box,
        BoxExtents      = extents,
        PhysicsMaterial = new AssetRefPhysicsMaterial { Id = new AssetGuid(2) },
        StaticData      = new StaticColliderData { IsTrigger = trigger },
      };
    }

    /// <summary>
    /// Pulls along -Y. World places it in X-Y with Z = 0.
    /// </summary>
    static readonly FPVector2 Gravity = new FPVector2(0, -10);

    [Fact]
    public void DynamicBodyFallsUnderGravityAndRestsOnAStaticColliderOfTheMap() {
      // The ground's top face is at y = 0.5; the falling box is 1 high, so it rests with its centre at 1.
      using var w = new World(new[] { StaticBox(FPVector2.Zero, new FPVector2(10, FP._0_50)) }, Gravity);
      var box = w.Add(new FPVector2(0, 5), Shape2D.CreateBox(new FPVector2(FP._0_50, FP._0_50)));

      // At the 60 steps a second the message assumes, 0.5 s of free fall gives y ≈ 5 − ½·10·0.25 =
      // 3.75 and v ≈ −5, inside both bounds.
      w.Step(30);
      var midway = w.Pos(box).Y;
      Assert.True(midway < 4 && midway > 1, $"after half a second the box is falling: y = {midway}");
      Assert.True(w.Body(box)->Velocity.Y < -3);

      // 300 steps in all, long enough for the box to settle on the ground.
      w.Step(270);
      var rest = w.Pos(box);
      Assert.True(FPMath.Abs(rest.Y - 1) < FP._0_05, $"resting on the ground: y = {rest.Y}");
      Assert.True(FPMath.Abs(rest.X) < FP._0_05, $"no drift: x = {rest.X}");
      // 30 more steps may move it less than 0.001.
      w.Step(30);
      Assert.True((w.Pos(box) - rest).Magnitude < FP.EN3, $"at rest: {rest} -> {w.Pos(box)}");
    }

    [Fact]
    public void TwoDynamicBodiesCollideAndSeparate() {
      var probe = new CollisionProbe();
      // No statics and no gravity, with restitution 1, so only the bodies' hit changes their
      // motion.
      using var w = new World(new MapStaticCollider2D[0], FPVector2.Zero, restitution: 1, extra: probe);
      var a = w.Add(new FPVector2(-3, 0), Shape2D.CreateCircle(FP._0_50));
      var b = w.Add(new FPVector2(3, 0), Shape2D.CreateCircle(FP._0_50));
      // Only a gets callbacks, so a single enter and a single exit are counted.
      w.F.Physics2D.SetCallbacks(a, CallbackFlags.OnDynamicCollisionEnter | CallbackFlags.OnDynamicCollisionExit);
      // The surfaces start 6 − 1 = 5 apart and close at 10 units a second.
      w.Body(a)->Velocity = new FPVector2(5, 0);
      w.Body(b)->Velocity = new FPVector2(-5, 0);

      var closest = FP.UseableMax;
      for (Int32 i = 0; i < 90; ++i) {
        w.Step(1);
        closest = FPMath.Min(closest, w.Pos(b).X - w.Pos(a).X);
      }
      // Centres meet at 1 when the radii of 0.5 touch. A value under 0.5 would mean the circles
      // overlapped deeply.
      Assert.True(closest < FP._1 + FP._0_10 && closest > FP._0_50, $"the circles touch without passing through: closest = {closest}");
      // With full restitution each body must come back at more than 4 of its 5 units a second.
      Assert.True(w.Body(a)->Velocity.X < -4 && w.Body(b)->Velocity.X > 4, $"bounced back: {w.Body(a)->Velocity.X}, {w.Body(b)->Velocity.X}");
      Assert.True(w.Pos(a).X < -3 && w.Pos(b).X > 3, "moving apart after the hit");
      Assert.Equal((1, 1), (probe.Enter, probe.Exit));
    }

    [Fact]
    public void TriggerColliderRaisesItsSignalAndLetsTheBodyThrough() {
      var probe = new TriggerProbe();
      // The trigger spans y -0.5 to 0.5, and the box of half size 0.25 starts at y = 3.
      using var w = new World(new[] { StaticBox(FPVector2.Zero, new FPVector2(2, FP._0_50), trigger: true) }, Gravity, extra: probe);
      var box = w.Add(new FPVector2(0, 3), Shape2D.CreateBox(new FPVector2(FP._0_25, FP._0_25)));
      w.F.Physics2D.SetCallbacks(box, CallbackFlags.OnStaticTrigger);

      w.Step(10);
      // After 10 steps the box is still above the trigger, so no signal has fired.
      Assert.Equal(0, probe.Count);
      w.Step(50);
      Assert.True(probe.Count > 0, "the falling body passed through the trigger and raised OnTrigger2D");
      Assert.True(w.Pos(box).Y < -1, $"the trigger does not stop the body: y = {w.Pos(box).Y}");
      var inside = probe.Count;
      w.Step(10);
      // Once the box has left the trigger, further steps raise no signal.
      Assert.Equal(inside, probe.Count);
    }

    [Fact]
    public void LinecastHitsTheNearestStaticColliderAndLinecastAllReturnsEveryHitInOrder() {
      // The farther box comes first in the map, so the order must come from the distance.
      using var w = new World(new[] {
        StaticBox(new FPVector2(10, 0), new FPVector2(FP._0_50, FP._0_50)),
        StaticBox(new FPVector2(5, 0), new FPVector2(FP._0_50, FP._0_50)),
        StaticBox(new FPVector2(7, 5), new FPVector2(FP._0_50, FP._0_50)),
      }, FPVector2.Zero);
      // The queries run after one step of the physics system.
      w.Step(1);

      // The line along the X axis crosses the boxes at x = 5 and x = 10. The box at (7, 5) lies
      // off it.
      var hit = w.F.Physics2D.Linecast(FPVector2.Zero, new FPVector2(20, 0));
      Assert.True(hit.HasValue);
      Assert.True(hit.Value.IsStatic);
      Assert.True(hit.Value.TryGetStaticCollider(w.F, out var collider));
      Assert.Equal(new FPVector2(5, 0), collider.Position);
      // The box at 5 with half size 0.5 has its near face at x = 4.5.
      Assert.True(FPMath.Abs(hit.Value.Point.X - FP._4 - FP._0_50) < FP._0_01, $"hit on the near face: {hit.Value.Point}");
      Assert.Equal(FPVector2.Left, hit.Value.Normal);

      var all = w.F.Physics2D.LinecastAll(FPVector2.Zero, new FPVector2(20, 0));
      // Two hits: the box at (7, 5) is missed.
      Assert.Equal(2, all.Count);
      Assert.True(all[0].Point.X < all[1].Point.X);
      // The far box's near face is at 10 − 0.5 = 9.5.
      Assert.True(FPMath.Abs(all[1].Point.X - 9 - FP._0_50) < FP._0_01, $"second hit on the far box: {all[1].Point}");

      // The segment ends at x = 3, before the first face at 4.5, so there is no hit.
      Assert.Null(w.F.Physics2D.Linecast(FPVector2.Zero, new FPVector2(3, 0)));
    }

    [Fact]
    public void DistanceJointHoldsABodyAtItsLengthWhileItSwingsUnderGravity() {
      using var w = new World(new MapStaticCollider2D[0], Gravity);
      var anchor = w.Add(FPVector2.Zero, Shape2D.CreateCircle(FP._0_25));
      // A kinematic anchor holds its place at the origin under gravity, which the last assertion
      // checks.
      w.Body(anchor)->IsKinematic = true;
      var bob = w.Add(new FPVector2(2, 0), Shape2D.CreateCircle(FP._0_25));
      var joints = new PhysicsJoints2D();
      // The two 2s match the bob's starting distance from the anchor, which the loop then checks
      // frame by frame.
      var joint  = DistanceJoint.CreateJoint(2, 2, anchor);
      joints.AddJoint(w.F, ref joint);
      // The joint goes into a PhysicsJoints2D component on the bob, so it acts on the bob toward
      // the anchor.
      w.F.Add(bob, joints);

      var lowest = FP._0;
      for (Int32 i = 0; i < 120; ++i) {
        w.Step(1);
        var d = (w.Pos(bob) - w.Pos(anchor)).Magnitude;
        Assert.True(FPMath.Abs(d - 2) < FP._0_10, $"frame {i}: the joint keeps the length, d = {d}");
        lowest = FPMath.Min(lowest, w.Pos(bob).Y);
      }
      // Starting level with the anchor, the bob must swing more than 1.5 below it.
      Assert.True(lowest < -FP._1_50, $"the body swung down on the joint: lowest y = {lowest}");
      Assert.Equal(FPVector2.Zero, w.Pos(anchor));
    }

    [Fact]
    public void ARestingBodyFallsAsleepAndWakesWhenAnotherLandsOnIt() {
      // After the step a resting body still holds half a step of gravity in its velocity, so rest
      // is told from the pose, not the velocity.
      using var w = new World(new[] { StaticBox(FPVector2.Zero, new FPVector2(10, FP._0_50)) }, Gravity, configure: c => c.AllowSleeping = true);
      var box = w.Add(new FPVector2(0, 5), Shape2D.CreateBox(new FPVector2(FP._0_50, FP._0_50)));
      w.Step(200);
      Assert.True(w.Body(box)->IsSleeping);
      Assert.Equal(FPVector2.Zero, w.Body(box)->Velocity);

      var top = w.Add(new FPVector2(0, 5), Shape2D.CreateBox(new FPVector2(FP._0_50, FP._0_50)));
      var woke = false;
      for (Int32 i = 0; i < 60; ++i) {
        w.Step(1);
        // Records whether any step showed the lower box awake.
        woke |= w.Body(box)->IsSleeping == false;
      }
      Assert.True(woke, "the hit wakes the sleeping body");
      // Stacked 1-high boxes sit 1 apart, so more than 0.75 shows the top box did not sink into
      // the lower one.
      Assert.True(w.Pos(top).Y - w.Pos(box).Y > FP._0_75, $"the falling box stays on top: {w.Pos(box).Y} / {w.Pos(top).Y}");
    }
  }
}
