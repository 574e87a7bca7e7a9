/*
 * Exercises the deterministic 3D physics through a small World harness. Each test builds a map of
 * static boxes and triangle meshes, adds entities, steps the frame and checks positions,
 * velocities, query hits, joint behaviour or signals. World wraps a TestFrame whose simulation
 * config lets every layer collide, and each step runs PhysicsSystem3D first, then any game system.
 * Static colliders get their array position as collider index, and mesh triangles must use that
 * index both as their dictionary key and as their StaticDataIndex. D turns fixed-point values into
 * doubles so xUnit's range assertions can check them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using Quantum.Physics3D;
using Quantum.Prototypes;
using Quantum.Task;
using static Quantum.PhysicsCommon;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  public unsafe class Physics3DTests {
    // A map with static colliders (and static mesh triangles, keyed by their collider index) and a
    // frame on it whose layers all collide; the 3D physics system runs each step.
    sealed class World : IDisposable {
      public readonly TestFrame T;
      public readonly SystemBase[] Systems;
      public Frame F => T.Frame;
      /// <summary>
      /// Queries and GetStaticCollider below are made through this thread-safe view of the same
      /// frame.
      /// </summary>
      public FrameThreadSafe Safe => (FrameThreadSafe)T.Frame;

      /// <summary>
      /// Collider indices are written into the caller's statics array in place, so the triangles
      /// dictionary must key each mesh by its position there; for example, statics [box, mesh] puts
      /// the mesh's triangles at key 1.
      /// </summary>
      public World(MapStaticCollider3D[] statics, Dictionary<Int32, TriangleCCW[]> triangles = null, AssetObject[] assets = null, SystemBase game = null, ConstraintsSolverType solver = ConstraintsSolverType.HybridJacobiGaussSeidel) {
        // Array order is the scheduling order used by Step: physics first, then the optional game
        // system.
        Systems = game == null ? new SystemBase[] { new PhysicsSystem3D() } : new[] { new PhysicsSystem3D(), game };
        for (Int32 i = 0; i < statics.Length; ++i) {
          statics[i].StaticData.ColliderIndex = i;
        }
        // A missing triangles dictionary becomes an empty SortedDictionary; map guid 10 stays
        // clear of the simulation config's guid 1 set in TestFrame.
        var map = new Map { Guid = new AssetGuid(10), StaticColliders3D = statics, StaticColliders3DTriangles = new SortedDictionary<Int32, TriangleCCW[]>(triangles ?? new()) };
        // -1 has every bit set, so each layer's row admits all layers; the map goes into the asset
        // list so the database holds it.
        T = new TestFrame((assets ?? new AssetObject[0]).Append(map), Systems, c => { c.Physics.LayerMatrix = Enumerable.Repeat(-1, PhysicsSceneSettings.LAYER_COUNT).ToArray(); c.Physics.SolverType = solver; });
        // The global map is set before the OnInit calls, so the systems initialise with the map
        // already in place.
        F.Global->Map = map;
        foreach (var s in Systems) {
          s.OnInit(F);
        }
      }

      public void Step(Int32 frames = 1) => T.Step(Systems, frames);

      /// <summary>
      /// Entities always get an identity rotation and a collider on the given layer; only dynamic
      /// ones also get a PhysicsBody3D, from a prototype carrying the current body version.
      /// </summary>
      public EntityRef Body(FPVector3 position, Shape3D shape, Boolean dynamic = true, Int32 layer = 0) {
        var e = F.Create();
        F.Add(e, new Transform3D { Position = position, Rotation = FPQuaternion.Identity });
        F.Add(e, PhysicsCollider3D.Create(F, shape, null, false, layer));
        if (dynamic) {
          new PhysicsBody3D_Prototype { Version = PhysicsBody3D_Prototype.BODY_PROTOTYPE_VERSION }.AddToEntity(F, e, default);
        }
        return e;
      }

      public FPVector3 Pos(EntityRef e) => F.Get<Transform3D>(e).Position;
      public void Dispose() => T.Dispose();
    }

    /// <summary>
    /// Divides the raw value by the raw value of one; a raw of RAW_ONE / 2 gives 0.5.
    /// </summary>
    static Double D(FP v) => v.RawValue / (Double)FP.RAW_ONE;

    /// <summary>
    /// Extents act as half sizes in these tests: centre y -1 with extent 1 gives the floor top at y
    /// 0 that the test comments rely on.
    /// </summary>
    static MapStaticCollider3D Box(String name, FPVector3 position, FPVector3 extents) => new MapStaticCollider3D {
      Position = position, Rotation = FPQuaternion.Identity, ShapeType = Shape3DType.Box, BoxExtents = extents,
      StaticData = new StaticColliderData { Name = name },
    };

    /// <summary>
    /// There is no position or size here; the geometry comes from the triangles stored under this
    /// collider's index.
    /// </summary>
    static MapStaticCollider3D MeshCollider(String name) => new MapStaticCollider3D {
      Rotation = FPQuaternion.Identity, ShapeType = Shape3DType.Mesh, StaticData = new StaticColliderData { Name = name },
    };

    // Two triangles making a square of the XZ plane at height y around x = cx, facing up, of collider index.
    static TriangleCCW[] Quad(Int32 cx, FP y, Int32 size, Int32 index) {
      // Corners span cx ± size on X and ± size on Z, so Quad(10, 0, 4, 1) covers x 6..14, z -4..4;
      // both triangles share the diagonal from (cx + size, -size) to (cx - size, size).
      var tris = new[] {
        new TriangleCCW { A = new FPVector3(cx - size, y, -size), B = new FPVector3(cx + size, y, -size), C = new FPVector3(cx - size, y, size) },
        new TriangleCCW { A = new FPVector3(cx + size, y, -size), B = new FPVector3(cx + size, y, size),  C = new FPVector3(cx - size, y, size) },
      };
      // Each triangle is tagged with its owning collider index, and its normal is computed only
      // after all three corners are set.
      for (Int32 i = 0; i < tris.Length; ++i) {
        tris[i].StaticDataIndex = index;
        tris[i].ComputeNormal();
      }
      return tris;
    }

    // A 3x3 grid of 2-unit cells from (x, y, -3), each cell split along its diagonal, of collider index.
    static TriangleCCW[] Grid(Int32 x, FP y, Int32 index) {
      var tris = new List<TriangleCCW>();
      for (Int32 i = 0; i < 9; ++i) {
        // i / 3 picks the X column and i % 3 the Z row, in 2-unit steps: i = 4 gives a = (x + 2,
        // y, -1), and the whole grid covers x..x + 6 and z -3..3.
        var a = new FPVector3(x + i / 3 * 2, y, i % 3 * 2 - 3);
        // Both triangles of a cell share the diagonal from a to a + (2, 0, 2).
        tris.Add(new TriangleCCW { A = a, B = a + new FPVector3(2, 0, 0), C = a + new FPVector3(2, 0, 2), StaticDataIndex = index });
        tris.Add(new TriangleCCW { A = a, B = a + new FPVector3(2, 0, 2), C = a + new FPVector3(0, 0, 2), StaticDataIndex = index });
      }
      var array = tris.ToArray();
      for (Int32 i = 0; i < array.Length; ++i) {
        array[i].ComputeNormal();
      }
      return array;
    }

    /// <summary>
    /// Runs once per solver type; World passes the type into the simulation config.
    /// </summary>
    [Theory]
    [InlineData(ConstraintsSolverType.HybridJacobiGaussSeidel)]
    [InlineData(ConstraintsSolverType.LegacyGaussSeidel)]
    public void DynamicBodiesFallAndRestOnStaticBoxAndStaticMesh(ConstraintsSolverType solver) {
      // The box floor's top and the mesh triangles both lie at y = 0, apart on X; the grid lies at y = 1.5.
      using var w = new World(new[] { Box("floor", new FPVector3(-10, -1, 0), new FPVector3(4, 1, 4)), MeshCollider("mesh"), MeshCollider("grid") },
                              new Dictionary<Int32, TriangleCCW[]> { [1] = Quad(10, FP._0, 4, 1), [2] = Grid(29, FP._1 + FP._0_50, 2) }, solver: solver);
      // Half extents of 0.5 make a unit box, which rests with its centre 0.5 above the surface.
      var half = new FPVector3(FP._0_50, FP._0_50, FP._0_50);
      var onBox   = w.Body(new FPVector3(-10, 3, 0), Shape3D.CreateBox(half));
      var stacked = w.Body(new FPVector3(-10, 5, 0), Shape3D.CreateBox(half));
      // A radius 0.5 sphere over x 10, inside the quad's area x 6..14.
      var onMesh  = w.Body(new FPVector3(10, 3, 0), Shape3D.CreateSphere(FP._0_50));
      // A small box lands across three triangles of the grid; another, turned by a tenth of a
      // degree, lands inside one (edges of the triangle almost along its own edges).
      var small = FPVector3.One * (FP._0_25 + FP._0_10);
      // With half size 0.35 the box spans x 32.65..33.35 and z -1.85..-1.15. In cell x 31..33 it
      // crosses the diagonal z = x - 34, touching two triangles. In cell x 33..35 it lies only
      // above z = x - 36, touching one more.
      var across = w.Body(new FPVector3(33, 8, -FP._1 - FP._0_50), Shape3D.CreateBox(small));
      // The box spans x 30.05..30.75 and z 1.15..1.85, wholly below the diagonal z = x - 28 of the
      // cell x 29..31, z 1..3.
      var turned = w.Body(new FPVector3(30 + FP._0_50 - FP._0_10, 8, FP._1 + FP._0_50), Shape3D.CreateBox(small));
      // The rotation is written through the component pointer before the first step, so the body
      // starts turned.
      w.F.Unsafe.GetPointer<Transform3D>(turned)->Rotation = FPQuaternion.Euler(0, FP._0_10, 0);

      w.Step(10);
      Assert.True(w.Pos(onBox).Y < 3 && w.Pos(onMesh).Y < 3, "gravity moves the bodies down");
      // That makes 180 steps in all, three simulated seconds at TestFrame's 1/60 step, for every
      // body to settle.
      w.Step(170);
      // Expected centres: half heights above floors at y 0, the stacked box one unit higher, and
      // grid height 1.5 plus half size 0.35, which is 1.85, for the small boxes.
      foreach (var (e, y) in new[] { (onBox, 0.5), (stacked, 1.5), (onMesh, 0.5), (across, 1.85), (turned, 1.85) }) {
        Assert.InRange(D(w.Pos(e).Y), y - 0.1, y + 0.1);
        Assert.InRange(D(w.F.Get<PhysicsBody3D>(e).Velocity.Magnitude), 0, 0.1);
      }
      // The small boxes lie flat on the grid, within the penetration allowance, and stay put.
      var before = new[] { w.Pos(across), w.Pos(turned) };
      w.Step(60);
      foreach (var (e, i) in new[] { (across, 0), (turned, 1) }) {
        var now = w.F.Get<Transform3D>(e);
        // The band lets a box sink up to 0.02 below 1.85 into the grid, but not rise above 1.86.
        Assert.InRange(D(now.Position.Y), 1.83, 1.86);
        // The body's rotated up axis keeping a Y of about 1 shows the box has not tipped; a turn
        // about Y alone leaves it unchanged.
        Assert.InRange(D((now.Rotation * FPVector3.Up).Y), 0.9999, 1.0001);
        // Over the last 60 steps, drift, speed and spin must each stay under 0.005.
        Assert.InRange(D((now.Position - before[i]).Magnitude), 0, 0.005);
        Assert.InRange(D(w.F.Get<PhysicsBody3D>(e).Velocity.Magnitude), 0, 0.005);
        Assert.InRange(D(w.F.Get<PhysicsBody3D>(e).AngularVelocity.Magnitude), 0, 0.005);
      }
    }

    [Fact]
    public void RaycastAndOverlapFindTheRightColliders() {
      // The floor top is at y 0 over x -8..8, and the mesh quad covers x 16..24, z -4..4.
      using var w = new World(new[] { Box("floor", new FPVector3(0, -1, 0), new FPVector3(8, 1, 8)), MeshCollider("mesh") },
                              new Dictionary<Int32, TriangleCCW[]> { [1] = Quad(20, FP._0, 4, 1) });
      // A radius 0.5 ball with no body on layer 1, top at y 1, under the ray cast at x 3.
      var ball = w.Body(new FPVector3(3, FP._0_50, 0), Shape3D.CreateSphere(FP._0_50), dynamic: false, layer: 1);
      w.Step();
      var physics = w.Safe.Physics3D;
      var down = FPVector3.Down;

      var floor = physics.Raycast(new FPVector3(0, 5, 0), down, 10);
      Assert.True(floor.HasValue);
      // GetStaticCollider maps the hit back to its map static, whose name identifies it.
      Assert.Equal("floor", floor.Value.GetStaticCollider(w.Safe).StaticData.Name);
      Assert.InRange(D(floor.Value.Point.Y), -0.01, 0.01);

      var onBall = physics.Raycast(new FPVector3(3, 5, 0), down, 10);
      Assert.Equal(ball, onBall.Value.Entity);
      Assert.InRange(D(onBall.Value.Point.Y), 0.99, 1.01);
      // The layer mask skips the ball's layer; the distance limits the line; statics can be left out.
      Assert.Equal("floor", physics.Raycast(new FPVector3(3, 5, 0), down, 10, 1 << 0).Value.GetStaticCollider(w.Safe).StaticData.Name);
      // From y 5, a length of 2 ends at y 3, short of the floor top at 0.
      Assert.False(physics.Raycast(new FPVector3(0, 5, 0), down, 2).HasValue);
      // Only dynamic and kinematic hits are asked for, and this line meets only the static floor.
      Assert.False(physics.Raycast(new FPVector3(0, 5, 0), down, 10, -1, QueryOptions.HitDynamics | QueryOptions.HitKinematics).HasValue);

      var mesh = physics.Raycast(new FPVector3(21, 5, 1), down, 10);
      Assert.Equal("mesh", mesh.Value.GetStaticCollider(w.Safe).StaticData.Name);
      Assert.InRange(D(mesh.Value.Point.Y), -0.01, 0.01);

      var hits = physics.OverlapShape(new FPVector3(3, FP._0_50, 0), FPQuaternion.Identity, Shape3D.CreateSphere(1));
      // A radius 1 sphere at the ball's centre spans y -0.5..1.5, so it meets the ball and the
      // floor top at 0, which gives two hits.
      Assert.Equal(2, hits.Count);
      Assert.Contains(Enumerable.Range(0, hits.Count), i => hits[i].Entity == ball);
      // The mask 1 << 1 admits only layer 1, the ball's, so one hit remains.
      hits = physics.OverlapShape(new FPVector3(3, FP._0_50, 0), FPQuaternion.Identity, Shape3D.CreateSphere(1), 1 << 1);
      Assert.Equal(1, hits.Count);
      Assert.Equal(ball, hits[0].Entity);
      // A box of extent 1 at y 0 inside the quad's area meets only mesh triangles; the count is
      // only required to be positive because several triangles may be hit.
      hits = physics.OverlapShape(new FPVector3(20, 0, 0), FPQuaternion.Identity, Shape3D.CreateBox(FPVector3.One));
      Assert.True(hits.Count > 0);
      Assert.Equal("mesh", hits[0].GetStaticCollider(w.Safe).StaticData.Name);
      // x 50 lies beyond every collider in this map.
      Assert.Equal(0, physics.OverlapShape(new FPVector3(50, 5, 0), FPQuaternion.Identity, Shape3D.CreateSphere(1)).Count);
    }

    [Fact]
    public void CharacterControllerWalksAlongTheFloorStopsAtAWallAndJumps() {
      // Guid 11 keeps this config apart from the simulation config (1) and the map (10); it is
      // passed as an asset so the database holds it.
      var config = new CharacterController3DConfig { Guid = new AssetGuid(11) };
      // The wall spans x 2.5..3.5 and y -1..3 across the floor.
      using var w = new World(new[] { Box("floor", new FPVector3(0, -1, 0), new FPVector3(10, 1, 10)), Box("wall", new FPVector3(3, 1, 0), new FPVector3(FP._0_50, 2, 10)) }, null, new[] { config });
      var e = w.F.Create();
      w.F.Add(e, new Transform3D { Rotation = FPQuaternion.Identity });
      // The controller is initialised from the config before it is added; afterwards it is used
      // through a pointer, so Grounded and Velocity are read from the frame's copy.
      var kcc = default(CharacterController3D);
      kcc.Init(w.F, config);
      w.F.Add(e, kcc);
      var c = w.F.Unsafe.GetPointer<CharacterController3D>(e);

      // Each iteration steps first and then moves; 120 iterations are two seconds of walking
      // right.
      for (Int32 i = 0; i < 120; ++i) {
        w.Step();
        c->Move(w.F, e, FPVector3.Right);
      }
      // The wall's face is at x = 2.5 and the controller's radius is 0.5.
      Assert.InRange(D(w.Pos(e).X), 1.8, 2.05);
      Assert.InRange(D(w.Pos(e).Y), -0.05, 0.05);
      Assert.True(c->Grounded);

      // After the jump, ten steps with zero input must leave the controller above 0.5 and still
      // rising.
      c->Jump(w.F);
      for (Int32 i = 0; i < 10; ++i) {
        w.Step();
        c->Move(w.F, e, FPVector3.Zero);
      }
      Assert.True(w.Pos(e).Y > FP._0_50 && c->Velocity.Y > 0, "the jump lifts the controller");
      Assert.False(c->Grounded);
      // 120 more steps give it time to land and be grounded again at y 0.
      for (Int32 i = 0; i < 120; ++i) {
        w.Step();
        c->Move(w.F, e, FPVector3.Zero);
      }
      Assert.InRange(D(w.Pos(e).Y), -0.05, 0.05);
      Assert.True(c->Grounded);
    }

    [Fact]
    public void HingeJointsHoldTheirBodies() {
      // With no statics, the bodies can only fall, swing and pull on their joints.
      using var w = new World(new MapStaticCollider3D[0]);
      var pivot = new FPVector3(0, 5, 0);
      var a = w.Body(pivot + FPVector3.Right, Shape3D.CreateSphere(FP._0_25));
      var b = w.Body(pivot + FPVector3.Right * 2, Shape3D.CreateSphere(FP._0_25));
      // a hangs from a world pivot, b from a's centre; both turn about Z only.
      var toWorld = HingeJoint3D.CreateJoint(w.F, a, FPVector3.Forward, default, default, default, default, default, FPVector3.Left, pivot);
      var toA = HingeJoint3D.CreateJoint(w.F, b, FPVector3.Forward, default, default, default, default, a, FPVector3.Left, FPVector3.Zero);
      // The component is added first because AddJoint is then reached through a pointer to it.
      w.F.Add(a, new PhysicsJoints3D());
      w.F.Add(b, new PhysicsJoints3D());
      w.F.Unsafe.GetPointer<PhysicsJoints3D>(a)->AddJoint(w.F, ref toWorld);
      w.F.Unsafe.GetPointer<PhysicsJoints3D>(b)->AddJoint(w.F, ref toA);
      // A push along the hinge axis: the hinges bring the bodies back to their plane.
      w.F.Unsafe.GetPointer<PhysicsBody3D>(b)->Velocity = new FPVector3(0, 0, 3);

      for (Int32 i = 0; i < 120; ++i) {
        w.Step();
        // Every frame, both links keep about unit length and b stays within 0.2 of z 0.
        Assert.InRange(D((w.Pos(a) - pivot).Magnitude), 0.9, 1.1);
        Assert.InRange(D((w.Pos(b) - w.Pos(a)).Magnitude), 0.9, 1.1);
        Assert.InRange(D(w.Pos(b).Z), -0.2, 0.2);
        // Turning about the hinge axis only: the rotations keep no part about X or Y.
        var rb = w.F.Get<Transform3D>(b).Rotation;
        // A rotation about Z alone has quaternion X and Y of zero, so their summed size must stay
        // under 0.03.
        Assert.InRange(D(FPMath.Abs(rb.X) + FPMath.Abs(rb.Y)), 0, 0.03);
      }
      // After two seconds, a has swung more than half a unit below the pivot, and the Z push has
      // been taken out.
      Assert.True(w.Pos(a).Y < pivot.Y - FP._0_50, "the pendulum swings down");
      Assert.InRange(D(w.Pos(a).Z), -0.01, 0.01);
      Assert.InRange(D(w.Pos(b).Z), -0.01, 0.01);
    }

    [Fact]
    public void HingeMotorTurnsAtItsSpeedAndStopsAtItsAngleLimit() {
      using var w = new World(new MapStaticCollider3D[0]);
      var pivot = new FPVector3(0, 5, 0);
      var a = w.Body(pivot, Shape3D.CreateSphere(FP._0_50));
      // The motor turns the world side at 90 deg/s relative to the body, so the body turns the
      // other way about Z, until the relative angle reaches its 60 degree upper limit.
      var hinge = HingeJoint3D.CreateJoint(w.F, a, FPVector3.Forward, -FP.Pi, 60 * FP.Deg2Rad, 90 * FP.Deg2Rad, default, default, FPVector3.Zero, pivot);
      w.F.Add(a, new PhysicsJoints3D());
      w.F.Unsafe.GetPointer<PhysicsJoints3D>(a)->AddJoint(w.F, ref hinge);
      // For a turn θ about Z the quaternion is (0, 0, sin θ/2, cos θ/2), so -2·atan2(Z, W) gives
      // -θ in degrees; the body turns negatively about Z, so Turn reads positive.
      Double Turn() { var q = w.F.Get<Transform3D>(a).Rotation; return -2 * Math.Atan2(D(q.Z), D(q.W)) * 180 / Math.PI; }

      w.Step(20);
      // 20 steps at 1/60 s take 1/3 s, so the expected turn is 30 degrees, give or take 3.
      var seconds = 20 * D(w.F.DeltaTime);
      // Angular velocity about Z is negative; negated and converted, it must read 88..92 degrees
      // per second.
      Assert.InRange(-D(w.F.Get<PhysicsBody3D>(a).AngularVelocity.Z) * 180 / Math.PI, 88, 92);
      Assert.InRange(Turn(), 90 * seconds - 3, 90 * seconds + 3);
      // 80 steps in all would give 120 degrees without a limit, so the 60 degree limit must have
      // stopped the body.
      w.Step(60);
      Assert.InRange(Turn(), 58, 62);
      Assert.InRange(D(w.F.Get<PhysicsBody3D>(a).AngularVelocity.Magnitude), 0, 0.05);
      Assert.InRange(D((w.Pos(a) - pivot).Magnitude), 0, 0.05);
    }

    /// <summary>
    /// Counts collision and trigger signals. Schedule returns the handle unchanged, so this system
    /// adds no work to a frame and only receives signals.
    /// </summary>
    sealed class SignalCounter : SystemBase, ISignalOnCollision3D, ISignalOnTrigger3D {
      public Int32 Collisions, Triggers;
      protected override TaskHandle Schedule(Frame f, TaskHandle taskHandle) => taskHandle;
      public void OnCollision3D(Frame f, CollisionInfo3D info) => Collisions++;
      public void OnTrigger3D(Frame f, TriggerInfo3D info) => Triggers++;
    }

    [Fact]
    public void CollisionsAndTriggersReachTheGameSignalsOnlyForEntitiesThatAskForThem() {
      // The trigger spans x -1..1 and y 1.5..2.5, in the path of the body falling at x 0 but not
      // of the one at x 3.
      var zone = Box("zone", new FPVector3(0, 2, 0), new FPVector3(1, FP._0_50, 1));
      zone.StaticData.IsTrigger = true;
      var signals = new SignalCounter();
      using var w = new World(new[] { Box("floor", new FPVector3(0, -1, 0), new FPVector3(6, 1, 6)), zone }, game: signals);
      var asks = w.Body(new FPVector3(0, 4, 0), Shape3D.CreateSphere(FP._0_50));
      var silent = w.Body(new FPVector3(3, 4, 0), Shape3D.CreateSphere(FP._0_50));
      // Only asks gets callbacks, for static collisions and static triggers; silent gets none.
      w.F.Physics3D.SetCallbacks(asks, CallbackFlags.OnStaticCollision | CallbackFlags.OnStaticTrigger);

      // Two seconds to fall through the zone and settle on the floor.
      w.Step(120);
      // The trigger is passed through and the floor holds both bodies.
      Assert.True(signals.Triggers > 0);
      Assert.InRange(D(w.Pos(asks).Y), 0.4, 0.6);
      Assert.InRange(D(w.Pos(silent).Y), 0.4, 0.6);

      // The counters are reset, so the next ten steps count only resting contact.
      signals.Collisions = signals.Triggers = 0;
      w.Step(10);
      // asks rests on the floor and raises one collision per step; silent rests there too but
      // raises none, and asks is out of the zone, so there are no triggers.
      Assert.Equal(10, signals.Collisions);
      Assert.Equal(0, signals.Triggers);
    }
  }
}
