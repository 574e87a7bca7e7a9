/*
 * Defines three navigation components as fixed-layout structs that hold state for the frame: an
 * avoidance obstacle, a pathfinder that keeps its waypoints in a buffer on the frame's tracked
 * heap, and an avoidance agent. Each one pairs its explicit field offsets with a Serialize method
 * that writes the fields in declaration order, plus OnAdded and OnRemoved hooks. The pathfinder's
 * SetConfig pushes one NavMeshAgentConfig to any steering or avoidance agent on the same entity.
 * The avoidance agent's OnAdded pulls the pathfinder's config without overwriting values already
 * set. Removing a pathfinder frees its waypoint buffer through SetWaypointsCapacity(f, 0).
 */
namespace Quantum {
  using Photon.Deterministic;
  using System;
  using System.Diagnostics;
  using System.Runtime.InteropServices;

#pragma warning disable CS1591

  #region Navigation/NavMeshAvoidanceObstacle.cs

  [StructLayout(LayoutKind.Explicit)]
  public struct NavMeshAvoidanceObstacle : IComponent {
    /// <summary>
    /// Matches the explicit layout: _velocity starts at offset 16 and its two 8-byte FP values end
    /// it at 32.
    /// </summary>
    public const int SIZE = 32;
    [FieldOffset(0)]
    internal byte       _disabled;
    [FieldOffset(1)]
    internal byte       _avoidanceLayer;
    // 6 bytes alignment
    [FieldOffset(8)]
    internal FP         _radius;
    [FieldOffset(16)]
    internal FPVector2  _velocity;

    public Boolean IsActive {
      set {
        // The flag is stored inverted, so true writes 0 and a zero-initialized component counts as
        // active.
        _disabled = (byte)(value ? 0 : 1);
      }
    }

    public Byte AvoidanceLayer {
      set {
        _avoidanceLayer = value;
      }
    }

    public FP Radius {
      get {
        return _radius;
      }
      set {
        _radius = value;
      }
    }

    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (NavMeshAvoidanceObstacle*)ptr;
      serializer.Stream.Serialize(&p->_disabled);
      serializer.Stream.Serialize(&p->_avoidanceLayer);
      FP.Serialize(&p->_radius, serializer);
      FPVector2.Serialize(&p->_velocity, serializer);
    }

    internal unsafe static void OnAdded(Quantum.Core.FrameBase f, EntityRef entity, void* component) {
      // The check runs whenever the obstacle is added, so adding it to an entity that already has
      // an avoidance agent fails the assertion.
      Assert.Always(!f.Has<NavMeshAvoidanceAgent>(entity), "An entity can only have a NavMeshAvoidanceObstacle or a NavMeshAvoidanceAgent component not both.");
    }

    internal unsafe static void OnRemoved(Quantum.Core.FrameBase f, EntityRef entity, void* component) {
    }
  }

  #endregion


  #region Navigation/NavMeshPathfinder.cs

  [StructLayout(LayoutKind.Explicit)]
  public struct NavMeshPathfinder : IComponent {
    /// <summary>
    /// _internalTarget starts at offset 72 and its 24 bytes end the struct at 96.
    /// </summary>
    public const int SIZE = 96;

    [FieldOffset(0)]
    internal byte    _active;
    [FieldOffset(1)]
    internal byte    _waypointIndex;
    [FieldOffset(2)]
    internal byte    _waypointCount;
    [FieldOffset(3)]
    internal byte    _waypointCapacity;
    /// <summary>
    /// One heap block holds three packed arrays, each sized by _waypointCapacity: 24-byte points
    /// first, then one flag byte per waypoint, then one Int16 link per waypoint, laid out as in
    /// GetWaypoints.
    /// </summary>
    [FramePrinter.PtrBufferAttribute(typeof(byte)    , nameof(_waypointCount), CapacityFieldName = nameof(_waypointCapacity), Label = "_waypointFlags", Order = 1)]
    [FramePrinter.PtrBufferAttribute(typeof(FPVector3), nameof(_waypointCount), CapacityFieldName = nameof(_waypointCapacity))]
    [FramePrinter.PtrBufferAttribute(typeof(Int16)   , nameof(_waypointCount),                                                Label = "_waypointLinks", Order = 2)]
    [FieldOffset(4)]
    private Ptr      _waypoints;

    [FieldOffset(8)]
    internal FP      _waypointDetectionDistanceSqr;
    [FieldOffset(16)]
    internal FP      _ttl;
    [FieldOffset(24)]
    internal AssetGuid _configId;
    [FieldOffset(32)]
    internal AssetGuid _navMeshID;
    [FieldOffset(40)]
    public NavMeshRegionMask RegionMask;
    [FieldOffset(48)]
    internal FPVector3 _inputTarget;
    [FieldOffset(72)]
    internal FPVector3 _internalTarget;

    public AssetGuid ConfigId {
      get { return _configId; }
    }

    public bool IsActive {
      get { return _active == 1; }
    }

    public int WaypointIndex {
      get { return _waypointIndex; }
    }

    /// <summary>
    /// This checks if the current waypoint is a link.
    /// </summary>
    public Boolean IsOnLink(Quantum.Core.FrameBase f) {
      return CurrentWaypointHasFlag(f, Navigation.WaypointFlag.LinkEnd);
    }

    /// <summary>
    /// This checks if the current waypoint has a given flags.
    /// This is the preferred method to check for modifiers like stairs or extra animations.
    /// </summary>
    public Boolean CurrentWaypointHasFlag(Quantum.Core.FrameBase f, Navigation.WaypointFlag waypointFlag) {
      // The index is checked against the count before any flag is read, so an inactive agent or a
      // finished path returns false. The flag test uses a bitwise AND, so any shared bit counts as
      // a match.
      return _active == 1 && _waypointIndex < _waypointCount && ((Byte)GetWaypointFlags(f, _waypointIndex) & (Byte)waypointFlag) > 0;
    }

    /// <summary>
    /// Get a waypoint by index.
    /// </summary>
    public unsafe FPVector3 GetWaypoint(Quantum.Core.FrameBase f, Int32 index) {
      Assert.Check(index < _waypointCapacity);
      var waypoints = GetWaypoints(f);
      // Indices at or past the current count but still under capacity give FPVector3.Zero rather
      // than stale buffer contents. With no buffer, the count is 0, so every index gives zero.
      if (index < waypoints.Count) {
        return waypoints.Points[index];
      }
      return FPVector3.Zero;
    }

    /// <summary>
    /// Get the flags for a waypoint.
    /// </summary>
    /// <returns>The flag isn't a bitmask, it just what was associated with the waypoint.</returns>
    public unsafe Navigation.WaypointFlag GetWaypointFlags(Quantum.Core.FrameBase f, Int32 index) {
      Assert.Check(index < _waypointCapacity);
      var waypoints = GetWaypoints(f);
      if (index < waypoints.Count) {
        return (Navigation.WaypointFlag)waypoints.Flags[index];
      }
      return (Navigation.WaypointFlag)0;
    }

    public static NavMeshPathfinder Create(Quantum.Core.FrameBase f, EntityRef entity, NavMeshAgentConfig config) {
      // Both targets start at FP.UseableMin on every axis instead of the zeroed default. SetConfig
      // then allocates the waypoint buffer.
      var result = new NavMeshPathfinder() {
        _inputTarget = new FPVector3(FP.UseableMin, FP.UseableMin, FP.UseableMin),
        _internalTarget = new FPVector3(FP.UseableMin, FP.UseableMin, FP.UseableMin),
      };

      result.SetConfig(f, entity, config);
      result.RegionMask = NavMeshRegionMask.Default;

      return result;
    }

    public unsafe void SetConfig(Quantum.Core.FrameBase f, EntityRef entity, NavMeshAgentConfig config, Boolean overwrite = true) {
      if (config == null) {
        // A null config falls back to the asset with the default ID.
        config = f.FindAsset<NavMeshAgentConfig>((AssetGuid)NavMeshAgentConfig.DEFAULT_ID);
      }
      _configId = config.Guid;

      // SetWaypointsCapacity returns true only when the capacity changed, which also dropped every
      // waypoint, so the index must go back to 0 to stay within the now-empty path.
      if (SetWaypointsCapacity(f, config.CachedWaypointCount)) {
        // reset progress
        _waypointIndex = 0;
      }

      // The same config is passed on to sibling components, and overwrite decides whether their
      // values that are already set get replaced.
      if (f.Has<NavMeshSteeringAgent>(entity)) {
        f.Unsafe.GetPointer<NavMeshSteeringAgent>(entity)->SetConfig(f, config, overwrite);
      }
      if (f.Has<NavMeshAvoidanceAgent>(entity)) {
        f.Unsafe.GetPointer<NavMeshAvoidanceAgent>(entity)->SetConfig(f, config, overwrite);
      }
    }

    public unsafe void SetTarget(Quantum.Core.FrameBase f, FPVector3 target, NavMesh navMesh) {
      if (_active == 1) {
        // when an agent is already moving any new target can get ignored, test for square distance
        if (target == _inputTarget) {
          _navMeshID = navMesh.Guid;
          return;
        } else {
          // Differences are taken on raw fixed-point values. Each square is shifted right by 16 to
          // bring it back to the same scale as StoppingDistanceSqrRaw. Example: a 2.0 offset on X
          // is raw 131072; squared and shifted, that gives 262144, which is raw 4.0.
          long dx = _inputTarget.X.RawValue - target.X.RawValue;
          long dy = _inputTarget.Y.RawValue - target.Y.RawValue;
          long dz = _inputTarget.Z.RawValue - target.Z.RawValue;

          long distSqr = (dx * dx >> 16) +
                         (dy * dy >> 16) +
                         (dz * dz >> 16);

          // A target within stopping distance of the previous input target only updates the
          // navmesh ID, and the current path and progress stay as they are.
          if (distSqr <= f.FindAsset<NavMeshAgentConfig>(_configId).StoppingDistanceSqrRaw) {
            _navMeshID = navMesh.Guid;
            return;
          }
        }
      }

      _inputTarget = target;
      // _inputTarget keeps the requested point for later comparisons. Only _internalTarget is
      // clamped to the navmesh grid.
      _internalTarget = target;
      navMesh.ClampToGrid(ref _internalTarget);

      _navMeshID = navMesh.Guid;

      var waypointCapacity = f.FindAsset<NavMeshAgentConfig>(_configId).CachedWaypointCount;
      // Resizes the buffer if the config's waypoint count has changed since the last call, which
      // discards the old path.
      SetWaypointsCapacity(f, waypointCapacity);

      var waypoints = GetWaypoints(f);

      // sweet special case - agent is on a link (still in hope...)
      if (CurrentWaypointHasFlag(f, Navigation.WaypointFlag.LinkEnd)) {
        // This branch can only run while already active, because CurrentWaypointHasFlag requires
        // _active. The path is kept and the current waypoint gets the Retarget bit added to it
        // instead.
        waypoints.Flags[_waypointIndex] |= (Byte)Navigation.WaypointFlag.Retarget;
      } else {
        // calculate new path just from the current agent position
        ResetWaypoints(f);

        // reset variables
        _active = 1;
      }
    }

    /// <summary>
    /// Stops the agent: no path, no target, no steering velocity.
    /// </summary>
    internal unsafe void Clear(Quantum.Core.FrameBase f, Navigation.Entry* e) {
      _active = 0;
      // Only the count and index are reset. The buffer stays allocated for the next path.
      ResetWaypoints(f);
      if (e->SteeringAgent != null) {
        e->SteeringAgent->Clear(f, e);
      }
    }

    internal void ResetWaypoints(Quantum.Core.FrameBase f) {
      _waypointIndex = 0;
      _waypointCount = 0;
    }

    internal unsafe void AddWaypoint(Quantum.Core.FrameBase f, FPVector3 position, Navigation.WaypointFlag flags = default, Int32 link = -1) {
      var waypoints = GetWaypoints(f);

      // The caller must leave room: the count can never pass the capacity the config set. A
      // default link of -1 is stored as Int16 -1.
      Assert.Check(_waypointCount < _waypointCapacity);

      waypoints.Points[_waypointCount] = position;
      waypoints.Flags[_waypointCount]  = (Byte)flags;
      waypoints.Links[_waypointCount]  = (Int16)link;

      ++_waypointCount;
    }

    struct WaypointList {
      public Byte       Count;
      public Byte       Capacity;
      public unsafe Byte*      Flags;
      public unsafe FPVector3* Points;
      public unsafe Int16*     Links;
    }

    unsafe WaypointList GetWaypoints(Quantum.Core.FrameBase f) {
      // With capacity 0 there is no heap block, and the default list has null pointers and a count
      // of 0.
      if (_waypointCapacity == 0) {
        return default;
      }

      // get data
      var rawPoints = (FPVector3*)f.TrackedHeap.Void(_waypoints);
      // Example for capacity 8: points take bytes 0–191, flags 192–199, and links 200–215, so the
      // block is 216 bytes.
      return new WaypointList() {
        Links    = (Int16*)(((byte*)rawPoints) + _waypointCapacity * 24 + _waypointCapacity),
        Flags    = (byte*)rawPoints + _waypointCapacity * 24,
        Points   = rawPoints,
        Capacity = _waypointCapacity,
        Count    = _waypointCount,
      };
    }

    private Boolean SetWaypointsCapacity(Quantum.Core.FrameBase f, Byte newCapacity) {
      // An unchanged capacity keeps the existing buffer and its waypoints untouched.
      if (newCapacity == _waypointCapacity) {
        return false;
      }

      // discard old waypoints
      _waypointCount = 0;
      _waypointCapacity = newCapacity;
      if (_waypoints != default) {
        f.TrackedHeap.Free(_waypoints);
        _waypoints = default;
      }

      if (_waypointCapacity > 0) {
        // 24 bytes per point, matching the stride used in GetWaypoints. The whole block is
        // capacity × 27 bytes, at most 6885 for a byte capacity of 255.
        const int POINT_SIZE = sizeof(float) * 3 * 2;
        const int FLAG_SIZE  = sizeof(byte);
        const int LINK_SIZE  = sizeof(short);
        _waypoints = f.TrackedHeap.AllocateAndClearPtr(_waypointCapacity * POINT_SIZE + _waypointCapacity * FLAG_SIZE + _waypointCapacity * LINK_SIZE);
      }
      return true;
    }

    /// <summary>
    /// The Conditional attribute removes calls to this method from builds that don't define DEBUG.
    /// </summary>
    [Conditional("DEBUG")]
    internal unsafe static void Debug(Quantum.Core.FrameBase f, Navigation.Entry* e) {
      var agent = e->PathfinderAgent;
      if (agent == null || agent->IsActive == false) {
        return;
      }

      var navMesh = f.FindAsset<NavMesh>(agent->_navMeshID);
      if (navMesh == null) {
        // maybe navmeshes were unloaded since it was last calculated
        return;
      }

      // debug path

      for (Int32 i = 0; i < agent->_waypointCount; ++i) {
        // draw centered on node + minimum required agent radius
        Draw.Circle(agent->GetWaypoint(f, i), navMesh.MinAgentRadius * FP._0_20 * 2,
          agent->_waypointIndex == i
          ? ColorRGBA.Cyan
          : (i == agent->_waypointCount - 1
          ? ColorRGBA.Lightgray
          : ColorRGBA.Yellow));
        // A segment is drawn in blue when the waypoint it leads to carries LinkStart.
        if (i > 0)
          Draw.Line(agent->GetWaypoint(f, i - 1), agent->GetWaypoint(f, i), ((Byte)agent->GetWaypointFlags(f, i) & (Byte)Navigation.WaypointFlag.LinkStart) > 0 ? ColorRGBA.Blue : ColorRGBA.Yellow);
      }

      // The requested target is drawn in magenta and the grid-clamped one in red, so any
      // difference made by clamping shows up.
      Draw.Circle(agent->_inputTarget, navMesh.MinAgentRadius * FP._0_50, ColorRGBA.Magenta);
      Draw.Circle(agent->_internalTarget, navMesh.MinAgentRadius * FP._0_50, ColorRGBA.Red);
    }

    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (NavMeshPathfinder*)ptr;
      serializer.Stream.Serialize(&p->_active);
      serializer.Stream.Serialize(&p->_waypointIndex);
      serializer.Stream.Serialize(&p->_waypointCount);
      serializer.Stream.Serialize(&p->_waypointCapacity);
      // The waypoint buffer as the raw bytes of its three packed arrays (see GetWaypoints).
      if (serializer.PointerSerialize(&p->_waypoints, out var key)) {
        // The byte count uses the capacity, not the waypoint count, so unused slots are written
        // too. It is 27 bytes per slot, the same as the allocation.
        var size = p->_waypointCapacity * (24 + sizeof(byte) + sizeof(short));
        var data = (byte*)serializer.PointerResolve(key, size);
        for (Int32 i = 0; i < size; ++i) {
          serializer.Stream.Serialize(data + i);
        }
      }
      FP.Serialize(&p->_waypointDetectionDistanceSqr, serializer);
      FP.Serialize(&p->_ttl, serializer);
      serializer.Stream.Serialize(&p->_configId.Value);
      serializer.Stream.Serialize(&p->_navMeshID.Value);
      // The region mask is written as one 64-bit value covering offsets 40 to 47.
      serializer.Stream.Serialize((UInt64*)&p->RegionMask);
      FPVector3.Serialize(&p->_inputTarget, serializer);
      FPVector3.Serialize(&p->_internalTarget, serializer);
    }

    internal unsafe static void OnAdded(Quantum.Core.FrameBase f, EntityRef entity, void* component) {
    }

    internal unsafe static void OnRemoved(Quantum.Core.FrameBase f, EntityRef entity, void* component) {
      var _this = (NavMeshPathfinder*)component;

      // free data tracked by frame heap
      _this->SetWaypointsCapacity(f, 0);
    }
  }

  #endregion

  #region Navigation/NavMeshAvoidanceAgent.cs

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct NavMeshAvoidanceAgent : IComponent {
    /// <summary>
    /// _desiredSpeed at offset 32 plus 8 bytes gives 40.
    /// </summary>
    public const int SIZE = 40;

    [FieldOffset(0)]
    internal byte        _priority;
    [FieldOffset(1)]
    internal byte        _avoidanceLayer;
    /// <summary>
    /// Bit 1 marks Priority as set, bit 2 AvoidanceLayer, and bit 4 AvoidanceMask. Each setter sets
    /// its bit, including when SetConfig calls it.
    /// </summary>
    [FieldOffset(2)]
    internal byte        _membersInitialized;
    // 1 byte alignment
    [FieldOffset(4)]
    internal int         _avoidanceMask;
    // 8 bytes alignment
    [FieldOffset(16)]
    internal FPVector2       _desiredDirection;
    [FieldOffset(32)]
    internal FP          _desiredSpeed;

    public Int32 AvoidanceMask {
      set {
        _avoidanceMask = value;
        _membersInitialized |= 4;
      }
    }

    public Byte AvoidanceLayer {
      set {
        _avoidanceLayer = value;
        _membersInitialized |= 2;
      }
    }

    public Byte Priority {
      set {
        _priority = value;
        _membersInitialized |= 1;
      }
    }

    internal void SetConfig(Quantum.Core.FrameBase f, NavMeshAgentConfig config, Boolean overwrite) {
      if (config == null) {
        config = f.FindAsset<NavMeshAgentConfig>((AssetGuid)NavMeshAgentConfig.DEFAULT_ID);
      }

      // With overwrite false, only the members whose bit is still clear are taken from the config.
      // For example, a Priority set earlier survives while the layer and mask are filled in.
      if ((_membersInitialized & 1) == 0 || overwrite) {
        Priority = config.Priority;
      }
      if ((_membersInitialized & 2) == 0 || overwrite) {
        AvoidanceLayer = (byte)config.AvoidanceLayer;
      }
      if ((_membersInitialized & 4) == 0 || overwrite) {
        AvoidanceMask = config.AvoidanceMask.BitMask;
      }
    }

    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (NavMeshAvoidanceAgent*)ptr;
      serializer.Stream.Serialize(&p->_priority);
      serializer.Stream.Serialize(&p->_avoidanceLayer);
      serializer.Stream.Serialize(&p->_membersInitialized);
      serializer.Stream.Serialize(&p->_avoidanceMask);
      FPVector2.Serialize(&p->_desiredDirection, serializer);
      FP.Serialize(&p->_desiredSpeed, serializer);
    }

    internal unsafe static void OnAdded(Quantum.Core.FrameBase f, EntityRef entity, void* component) {
      // Takes the pathfinder's config for the values not set yet.
      if (f.Unsafe.TryGetPointer<NavMeshPathfinder>(entity, out var pathfinder)) {
        ((NavMeshAvoidanceAgent*)component)->SetConfig(f, f.FindAsset<NavMeshAgentConfig>(pathfinder->_configId), false);
      }
    }

    internal unsafe static void OnRemoved(Quantum.Core.FrameBase f, EntityRef entity, void* component) {
    }
  }

  #endregion

#pragma warning restore CS1591
}
