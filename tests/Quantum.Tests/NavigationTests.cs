/*
 * Builds a small ring-shaped navmesh by hand and runs the game's navigation system on it, one
 * scheduled tick at a time, to check path following, avoidance and the navigation callbacks.
 * BuildRing turns the Points and Tris tables into vertices, triangles with portals, unshared-edge
 * borders and the two lookup grids. Setup hands the mesh and an agent config to a TestFrame with
 * navigation callbacks enabled. CreateAgent gives an entity a transform, pathfinder, steering
 * agent and optionally an avoidance agent, then sets its target. Step schedules the system through
 * the frame's task context. RecordingNavigationSystem logs each reached waypoint and failed search
 * before passing the call on to the inherited handler.
 */
using System;
using System.Collections.Generic;
using Photon.Deterministic;
using Quantum;
using Xunit;

namespace Quantum.Tests {
  using Assert = Xunit.Assert;

  public unsafe class NavigationTests {
    /// <summary>
    /// The navigation system of the game, recording the callbacks it gets.
    /// </summary>
    sealed class RecordingNavigationSystem : Quantum.Core.NavigationSystem, INavigationCallbacks {
      /// <summary>
      /// One entry per callback, in call order, so tests can check the waypoint sequence by index.
      /// </summary>
      public readonly List<(EntityRef Entity, FPVector3 Waypoint, Navigation.WaypointFlag Flags)> Reached = new();
      public readonly List<EntityRef> Failed = new();

      void INavigationCallbacks.OnWaypointReached(EntityRef entity, FPVector3 waypoint, Navigation.WaypointFlag waypointFlags, ref Boolean resetAgent) {
        Reached.Add((entity, waypoint, waypointFlags));
        // The inherited handler still runs, so recording leaves the system's own reaction to the
        // callback in place.
        OnWaypointReached(entity, waypoint, waypointFlags, ref resetAgent);
      }

      void INavigationCallbacks.OnSearchFailed(EntityRef entity, ref Boolean resetAgent) {
        Failed.Add(entity);
        // Logs the entity, then defers to the inherited handler as for waypoints.
        OnSearchFailed(entity, ref resetAgent);
      }
    }

    // A square ring in X-Z: the mesh spans [-8, 8], the hole x in [-2, 2], z in [-6, 3].
    static readonly Int32[] Points = { -8, -8, 8, -8, 8, 8, -8, 8, -2, -6, 2, -6, 2, 3, -2, 3 };
    /// <summary>
    /// Eight triangles, two per side, each pair filling the strip between an outer edge and the
    /// matching inner edge. For example, 0,1,5 and 0,5,4 cover the strip between (-8,-8)-(8,-8) and
    /// (-2,-6)-(2,-6).
    /// </summary>
    static readonly Int32[] Tris   = { 0, 1, 5, 0, 5, 4, 1, 2, 6, 1, 6, 5, 2, 3, 7, 2, 7, 6, 3, 0, 4, 3, 4, 7 };
    /// <summary>
    /// A 4 × 4 grid of 5-unit cells spans 20 units, [-10, 10] on both axes, enclosing the mesh's
    /// [-8, 8].
    /// </summary>
    const Int32 Cells = 4, CellSize = 5;

    /// <summary>
    /// Builds the navmesh data the pathfinder reads: triangles with portals to their neighbours,
    /// borders on the unshared edges, and the triangle and border grids.
    /// </summary>
    static NavMesh BuildRing() {
      var n = Tris.Length / 3;
      var vertices = new NavMeshVertex[Points.Length / 2];
      for (var i = 0; i < vertices.Length; i++) {
        // Each 2D point becomes an X-Z vertex at Y = 0.
        vertices[i] = new NavMeshVertex { Point = new FPVector3(Points[2 * i], 0, Points[2 * i + 1]), Borders = new Int32[0] };
      }
      var triangles = new NavMeshTriangle[n];
      var borders = new List<NavMeshBorder>();
      for (var t = 0; t < n; t++) {
        var v = new[] { Tris[3 * t], Tris[3 * t + 1], Tris[3 * t + 2] };
        var center = (vertices[v[0]].Point + vertices[v[1]].Point + vertices[v[2]].Point) / 3;
        var portals = new List<NavMeshPortal>();
        var triBorders = new List<Int32>();
        for (var k = 0; k < 3; k++) {
          // Walks the edges (v0,v1), (v1,v2), (v2,v0).
          Int32 a = v[k], b = v[(k + 1) % 3];
          var neighbor = -1;
          // The neighbour is the first other triangle holding both edge vertices. If there is
          // none, the edge is on the outer or inner rim and becomes a border.
          for (var u = 0; u < n && neighbor < 0; u++) {
            var w = new[] { Tris[3 * u], Tris[3 * u + 1], Tris[3 * u + 2] };
            if (u != t && Array.IndexOf(w, a) >= 0 && Array.IndexOf(w, b) >= 0) {
              neighbor = u;
            }
          }
          // Runs from the centroid to the edge midpoint. It serves as the border normal and as the
          // heading for the portal's left/right test.
          var outward = (vertices[a].Point + vertices[b].Point) / 2 - center;
          if (neighbor < 0) {
            // The index is taken before Add, so it equals the new border's position in the list.
            triBorders.Add(borders.Count);
            borders.Add(new NavMeshBorder { V0 = vertices[a].Point, V1 = vertices[b].Point, Normal = outward.Normalized });
            continue;
          }
          // Left is the vertex counter-clockwise of the way out through the edge (X right, Z up).
          var toA = vertices[a].Point - center;
          // Worked case: triangle 0's edge 5→0 is shared with triangle 1. The centroid is (2/3,
          // -22/3) and the midpoint (-3, -7), so outward ≈ (-3.67, 0.33) and toA (to vertex 5) ≈
          // (1.33, 1.33). The cross product ≈ -5.33 is negative, so Left = 0 and Right = 5.
          var aIsLeft = outward.X * toA.Z - outward.Z * toA.X > 0;
          portals.Add(new NavMeshPortal { LeftVertex = aIsLeft ? a : b, RightVertex = aIsLeft ? b : a, Neighbor = neighbor });
        }
        // Every triangle is flat (Normal Up) with cost 1, so path choice depends only on distance.
        triangles[t] = new NavMeshTriangle {
          Vertex0 = v[0], Vertex1 = v[1], Vertex2 = v[2], Center = center, Normal = FPVector3.Up,
          Neighbors = portals.ToArray(), Borders = triBorders.ToArray(), Cost = FP._1,
        };
      }
      // WorldOffset (-10, -10) puts the grid's lower corner at the edge of the 20-unit span.
      var mesh = new NavMesh {
        Guid = new AssetGuid(10), Name = "Ring", GridSizeX = Cells, GridSizeY = Cells, GridNodeSize = CellSize,
        WorldOffset = new FPVector2(-Cells * CellSize / 2, -Cells * CellSize / 2), MinAgentRadius = FP._0_25,
        Vertices = vertices, Triangles = triangles, Borders = borders.ToArray(),
        TrianglesGrid = new NavMeshTriangleNode[Cells * Cells], BorderGrid = new NavMeshBorderNode[Cells * Cells],
      };
      // A cell lists every triangle and border whose X-Z bounds touch it.
      for (var c = 0; c < Cells * Cells; c++) {
        // Cell c is column c % 4 and row c / 4. For example, c = 5 gives minX = -10 + 5 = -5 and
        // minZ = -5.
        FP minX = -Cells * CellSize / 2 + c % Cells * CellSize, minZ = -Cells * CellSize / 2 + c / Cells * CellSize;
        // Compares the points' X-Z bounding box with the cell. The comparisons are inclusive, so
        // an item lying on a cell edge is listed in both cells.
        bool Touches(params FPVector3[] p) {
          FP x0 = p[0].X, x1 = p[0].X, z0 = p[0].Z, z1 = p[0].Z;
          foreach (var q in p) {
            x0 = FPMath.Min(x0, q.X); x1 = FPMath.Max(x1, q.X); z0 = FPMath.Min(z0, q.Z); z1 = FPMath.Max(z1, q.Z);
          }
          return x0 <= minX + CellSize && x1 >= minX && z0 <= minZ + CellSize && z1 >= minZ;
        }
        var inCell = new List<Int32>();
        for (var t = 0; t < n; t++) {
          if (Touches(vertices[triangles[t].Vertex0].Point, vertices[triangles[t].Vertex1].Point, vertices[triangles[t].Vertex2].Point)) {
            inCell.Add(t);
          }
        }
        mesh.TrianglesGrid[c].Triangles = inCell.ToArray();
        // The list is reused for borders, so it is cleared after the triangles are copied out.
        inCell.Clear();
        for (var b = 0; b < mesh.Borders.Length; b++) {
          if (Touches(mesh.Borders[b].V0, mesh.Borders[b].V1)) {
            inCell.Add(b);
          }
        }
        mesh.BorderGrid[c].Borders = inCell.ToArray();
      }
      return mesh;
    }

    static TestFrame Setup(NavMeshAgentConfig agent, out NavMesh mesh, out RecordingNavigationSystem system) {
      mesh = BuildRing();
      system = new RecordingNavigationSystem();
      // Tests read Reached and Failed, which are filled only from the callbacks enabled here.
      return new TestFrame(new AssetObject[] { mesh, agent }, new SystemBase[] { system }, c => c.Navigation.EnableNavigationCallbacks = true);
    }

    static EntityRef CreateAgent(Frame f, NavMeshAgentConfig config, NavMesh mesh, FPVector2 from, FPVector2 to, Boolean avoid) {
      var e = f.Create();
      f.Add(e, new Transform2D { Position = from });
      // The pathfinder is built from the config and added before SetTarget is called through its
      // pointer.
      f.Add(e, NavMeshPathfinder.Create(f, e, config));
      f.Add(e, default(NavMeshSteeringAgent));
      if (avoid) {
        f.Add(e, default(NavMeshAvoidanceAgent));
      }
      // XOY maps the 2D target (x, y) to (x, 0, y) in the mesh's X-Z plane.
      f.Unsafe.GetPointer<NavMeshPathfinder>(e)->SetTarget(f, to.XOY, mesh);
      return e;
    }

    /// <summary>
    /// One tick, scheduled the way QuantumGame.OnSimulate does it.
    /// </summary>
    static void Step(TestFrame t, SystemBase system) {
      var f = t.Frame;
      var tasks = t.Context.TaskContext;
      // Same order as a game tick: frame begin, task frame begin, the system scheduled on the root
      // task, task frame end, frame end.
      f.OnFrameSimulateBegin();
      tasks.BeginFrame(f);
      system.OnSchedule(f, tasks.AddRootTask());
      tasks.EndFrame();
      f.OnFrameSimulateEnd();
      // No session advances the frame here, so the number is bumped by hand.
      f.Number++;
    }

    [Fact]
    public void AgentFollowsWaypointsAroundTheHoleToTheTarget() {
      var config = new NavMeshAgentConfig { Guid = new AssetGuid(11) };
      using var t = Setup(config, out var mesh, out var system);
      var f = t.Frame;
      var e = CreateAgent(f, config, mesh, new FPVector2(-6, 0), new FPVector2(6, 0), false);

      // The cap of 600 steps stops a stuck agent from looping forever. The loop ends once the
      // pathfinder goes inactive.
      for (var i = 0; i < 600 && f.Get<NavMeshPathfinder>(e).IsActive; i++) {
        Step(t, system);
        var p = f.Get<Transform2D>(e).Position;
        // Transform2D's Y is the mesh's Z. The 0.01 margin allows the agent to skim the hole's top
        // edge at z = 3.
        Assert.False(p.X > -2 && p.X < 2 && p.Y < 3 - FP.EN2, $"agent inside the hole at {p}");
        Assert.True(p.X <= 6, $"agent went past the target to {p}");
      }

      Assert.False(f.Get<NavMeshPathfinder>(e).IsActive);
      Assert.True((f.Get<Transform2D>(e).Position - new FPVector2(6, 0)).Magnitude <= config.StoppingDistance);
      // The corners of the hole on the short side, then the target.
      Assert.Equal(3, system.Reached.Count);
      // The top route (-6,0)→(-2,3)→(2,3)→(6,0) is 5 + 4 + 5 = 14 long. The bottom route through
      // (-2,-6) and (2,-6) is about 7.21 + 4 + 7.21 ≈ 18.4, so the agent takes the top corners.
      Assert.Equal(new FPVector3(-2, 0, 3), system.Reached[0].Waypoint);
      Assert.Equal(new FPVector3(2, 0, 3), system.Reached[1].Waypoint);
      Assert.Equal(new FPVector3(6, 0, 0), system.Reached[2].Waypoint);
      // Only the Target bit is checked, whatever other flags the last waypoint carries.
      Assert.Equal(Navigation.WaypointFlag.Target, system.Reached[2].Flags & Navigation.WaypointFlag.Target);
      Assert.All(system.Reached, r => Assert.Equal(e, r.Entity));
    }

    [Fact]
    public void AvoidanceAgentsPassEachOtherWithoutOverlapping() {
      var config = new NavMeshAgentConfig { Guid = new AssetGuid(11) };
      using var t = Setup(config, out var mesh, out var system);
      var f = t.Frame;
      var a = CreateAgent(f, config, mesh, new FPVector2(-6, 5), new FPVector2(6, 5), true);
      var b = CreateAgent(f, config, mesh, new FPVector2(6, 5), new FPVector2(-6, 5), true);

      // Starts at the largest usable value so the first measured distance replaces it.
      var closest = FP.UseableMax;
      // Keeps stepping while either agent is still moving, for at most 900 steps.
      for (var i = 0; i < 900 && (f.Get<NavMeshPathfinder>(a).IsActive || f.Get<NavMeshPathfinder>(b).IsActive); i++) {
        Step(t, system);
        closest = FPMath.Min(closest, (f.Get<Transform2D>(a).Position - f.Get<Transform2D>(b).Position).Magnitude);
      }

      // Both agents travel the same line z = 5 in opposite directions, yet their centres must stay
      // at least two avoidance radii apart.
      Assert.True(closest >= config.AvoidanceRadius * 2, $"agents came {closest} close");
      Assert.True((f.Get<Transform2D>(a).Position - new FPVector2(6, 5)).Magnitude <= config.StoppingDistance);
      Assert.True((f.Get<Transform2D>(b).Position - new FPVector2(-6, 5)).Magnitude <= config.StoppingDistance);
    }

    [Fact]
    public void CallbackAgentsAreMovedByTheGameAndFailedSearchesAreReported() {
      // Without target correction, a target off the mesh is not moved onto it, which lets the
      // search for lost fail.
      var config = new NavMeshAgentConfig { Guid = new AssetGuid(11), MovementType = Navigation.MovementType.Callback, AutomaticTargetCorrection = false };
      using var t = Setup(config, out var mesh, out var system);
      var f = t.Frame;
      var walker = CreateAgent(f, config, mesh, new FPVector2(-6, 5), new FPVector2(6, 5), false);
      // Without target correction a target in the hole has no path.
      var lost = CreateAgent(f, config, mesh, new FPVector2(-6, -2), new FPVector2(0, 0), false);

      // Only the walker ends the loop. The lost agent's failure is expected to be reported within
      // these steps.
      for (var i = 0; i < 600 && f.Get<NavMeshPathfinder>(walker).IsActive; i++) {
        Step(t, system);
      }

      Assert.False(f.Get<NavMeshPathfinder>(walker).IsActive);
      Assert.True((f.Get<Transform2D>(walker).Position - new FPVector2(6, 5)).Magnitude < FP._0_10, $"walker stopped at {f.Get<Transform2D>(walker).Position}");
      // Exactly one failure, for lost alone. The walker never fails.
      Assert.Equal(new[] { lost }, system.Failed);
      Assert.False(f.Get<NavMeshPathfinder>(lost).IsActive);
      // The failed agent never moved from its start.
      Assert.Equal(new FPVector2(-6, -2), f.Get<Transform2D>(lost).Position);
    }
  }
}
