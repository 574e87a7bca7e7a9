/*
 * Defines the fixed-layout component structs and value types for 2D navmesh steering, region masks
 * and 2D physics bodies, colliders and collision callbacks. Each component fixes its byte layout
 * with explicit field offsets that sum to its SIZE constant, and has a Serialize method that
 * writes the fields in a fixed order. Its OnAdded and OnRemoved hooks prepare or release data when
 * the component is attached or detached. Several components depend on each other through the
 * frame: the steering agent reads the pathfinder's config, and the body's reset methods read the
 * collider's shape. The callbacks list and compound collider shapes live in frame heap memory
 * owned by the component.
 */
#region NavMeshSteeringAgent.cs

namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum.Core;

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public struct NavMeshSteeringAgent : Quantum.IComponent {
    /// <summary>
    /// Total bytes of the layout: the velocity vector starts at offset 24 and takes 16 bytes, so
    /// the struct ends at 40.
    /// </summary>
    public const Int32 SIZE = 40;
    [FieldOffset(0)]
    internal NullableNonNegativeFP _maxSpeed;
    [FieldOffset(8)]
    internal NullableNonNegativeFP _acceleration;
    [FieldOffset(24)]
    internal FPVector2 _velocity;
    public FP Acceleration {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        // An unset value falls back to the type's default rather than to the agent config;
        // SetConfig is what fills unset values.
        return _acceleration.ValueOrDefault();
      }
      set {
        _acceleration = value;
      }
    }
    public FP CurrentSpeed {
      get {
        // Each squared component is shifted right by 16 to bring the product back to 16 fractional
        // bits before the raw square root. For velocity (3, 4) the raws are 196608 and 262144, the
        // shifted squares add to 1638400 (25.0), and the raw square root yields 5.
        return FP.FromRaw(FPMath.SqrtRaw((_velocity.X.RawValue * _velocity.X.RawValue >> 16) + (_velocity.Y.RawValue * _velocity.Y.RawValue >> 16)));
      }
    }
    public FP MaxSpeed {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return _maxSpeed.ValueOrDefault();
      }
      set {
        _maxSpeed = value;
      }
    }
    public FPVector2 Velocity {
      get {
        return _velocity;
      }
    }

    /// <summary>
    /// With overwrite false this only fills values that were never set, so values set before the
    /// config arrives are kept; with overwrite true both are replaced.
    /// </summary>
    internal void SetConfig(FrameBase f, NavMeshAgentConfig config, Boolean overwrite) {
      if (config == null) {
        // A null config falls back to the asset registered under the default config id.
        config = f.FindAsset<NavMeshAgentConfig>((AssetGuid)NavMeshAgentConfig.DEFAULT_ID);
      }
      if (_maxSpeed.HasValue == false || overwrite) {
        MaxSpeed = config.Speed;
      }

      if (_acceleration.HasValue == false || overwrite) {
        Acceleration = config.Acceleration;
      }
    }

    /// <summary>
    /// Only velocity is reset; the speed and acceleration settings and both parameters are left
    /// untouched.
    /// </summary>
    internal unsafe void Clear(FrameBase f, Navigation.Entry* e) {
      _velocity.X = 0;
      _velocity.Y = 0;
    }

    /// <summary>
    /// Writes the raw nullable values, so the set or unset state travels with the data.
    /// </summary>
    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (NavMeshSteeringAgent*)ptr;
      serializer.Stream.Serialize(&p->_maxSpeed._value);
      serializer.Stream.Serialize(&p->_acceleration._value);
      FPVector2.Serialize(&p->_velocity, serializer);
    }

    /// <summary>
    /// Without a pathfinder on the entity nothing is filled in, and unset values keep reading as
    /// defaults.
    /// </summary>
    internal static unsafe void OnAdded(FrameBase f, EntityRef entity, void* component) {
      // Takes the pathfinder's config for the values not set yet.
      if (f.Unsafe.TryGetPointer<NavMeshPathfinder>(entity, out var pathfinder)) {
        ((NavMeshSteeringAgent*)component)->SetConfig(f, f.FindAsset<NavMeshAgentConfig>(pathfinder->_configId), false);
      }
    }

    internal static unsafe void OnRemoved(FrameBase f, EntityRef entity, void* component) {
    }
  }
}

#endregion

#region NavMeshRegionMask.cs

namespace Quantum
{
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  /// <summary>
  /// A 64-bit set of navmesh regions where each bit is one region.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct NavMeshRegionMask : System.IEquatable<NavMeshRegionMask>
  {
    public const System.Int32 SIZE = 8;
    [FieldOffset(0)]
    private System.UInt64 _regions;

    /// <summary>
    /// All bits set, so every region counts as enabled.
    /// </summary>
    public static NavMeshRegionMask Default => new NavMeshRegionMask(System.UInt64.MaxValue);

    public static NavMeshRegionMask Combine(NavMeshRegionMask a, NavMeshRegionMask b)
    {
      // Intersection: a region stays enabled only if both masks enable it.
      a._regions &= b._regions;
      return a;
    }

    public NavMeshRegionMask(System.UInt64 regions)
    {
      _regions = regions;
    }

    /// <summary>
    /// Both properties test the same all-zero state from opposite sides.
    /// </summary>
    public bool HasValidRegions => _regions != 0;

    public bool IsMainArea => _regions == 0;

    /// <summary>
    /// Region should be in 0 to 63; C# uses only the low six bits of a ulong shift count, so 64
    /// tests the same bit as 0.
    /// </summary>
    public bool IsRegionEnabled(int region) => (_regions & ((System.UInt64)1 << region)) != 0;

    /// <summary>
    /// True when every region enabled here is also enabled in other; an empty mask is a subset of
    /// any mask.
    /// </summary>
    public bool IsSubset(NavMeshRegionMask other) => (_regions & other._regions) == _regions;

    /// <summary>
    /// Resets to all regions enabled, the same value as Default, not to zero.
    /// </summary>
    public void Clear() => _regions = System.UInt64.MaxValue;

    public bool Equals(NavMeshRegionMask other) => _regions == other._regions;

    public override bool Equals(object obj) => base.Equals(obj);

    public override int GetHashCode()
    {
      int hash = -1295518248;
      hash = hash * -1521134295 + _regions.GetHashCode();
      return hash;
    }

    public override string ToString() => _regions.ToString();

    public void Serialize(ByteStream stream, bool write)
    {
      _regions = stream.Serialize(write, _regions);
    }
  }
}

#endregion

#region PhysicsBody2D.cs

namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum.Core;
  using Quantum.Prototypes;

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct PhysicsBody2D : Quantum.IComponent {
    /// <summary>
    /// Byte size of the explicit layout; the last FPVector2 starts at 104 and ends at 120.
    /// </summary>
    public const Int32 SIZE = 120;
    /// <summary>
    /// Drag and angular drag are stored as UInt16 with the FP raw value shifted right by 6 bits,
    /// trading low precision bits for a smaller field.
    /// </summary>
    const Int32 DRAG_PRECISION = 10;
    [FieldOffset(0)]
    internal ConfigFlags Config;
    [FieldOffset(1)]
    internal PhysicsCommon.PhysicsBodyStatus Status;
    [FieldOffset(2)]
    private Int16 _padding;
    [FieldOffset(4)]
    private UInt16 _drag;
    [FieldOffset(6)]
    private UInt16 _angularDrag;
    /// <summary>
    /// Inverse mass kept as the raw value of a fixed-point number, squeezed into 32 bits; zero
    /// means no mass (kinematic).
    /// </summary>
    [FieldOffset(8)]
    internal Int32 _massInverseRawInt;
    /// <summary>
    /// Raw fixed-point gravity multiplier; InitBody sets it to the raw value of 1 when no scale is
    /// given.
    /// </summary>
    [FieldOffset(12)]
    internal Int32 _gravityScaleRawInt;
    const Int32 FIRST_FP_OFFSET = 16;
    const Int32 FIRST_FPVECTOR2_OFFSET = 56;
    [FieldOffset(16)]
    internal FP InertiaInverse;
    [FieldOffset(24)]
    public FP AngularVelocity;
    [FieldOffset(32)]
    private FP _torque;
    [FieldOffset(40)]
    internal FP SleepTime;
    [FieldOffset(48)]
    internal FP LastRotation;
    [FieldOffset(56)]
    public FPVector2 Velocity;
    [FieldOffset(72)]
    private FPVector2 _force;
    [FieldOffset(88)]
    internal FPVector2 LastPosition;
    [FieldOffset(104)]
    public FPVector2 CenterOfMass;
    public FPVector2 Force {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return _force;
      }
    }
    public FP Torque {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return _torque;
      }
    }
    public Boolean Enabled {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        // Any status other than the zero value counts as enabled, asleep included.
        return Status != 0;
      }
    }
    public Boolean IsSleeping {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return Status == PhysicsCommon.PhysicsBodyStatus.Asleep;
      }
    }
    public FP Drag {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        // Undoes the 6-bit shift of the setter. Drag 0.5 has raw 32768, is stored as 512, and
        // reads back as 512 << 6 = 32768.
        return new FP { RawValue = (Int64)_drag << 6 };
      }
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set {
        // The stored range is 0 up to just under 64; the UInt16 cast keeps only the low 16 bits of
        // larger or negative raw values, and the lowest 6 raw bits are dropped.
        _drag = (UInt16)(value.RawValue >> 6);
      }
    }
    public FP AngularDrag {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return new FP { RawValue = (Int64)_angularDrag << 6 };
      }
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set {
        _angularDrag = (UInt16)(value.RawValue >> 6);
      }
    }
    public Boolean UseContinuousCollisionDetection {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return (Config & ConfigFlags.UseContinuousCollisionDetection) == ConfigFlags.UseContinuousCollisionDetection;
      }
    }
    public FP Mass {
      get {
        FP result;
        result = default(FP);
        {
          if (_massInverseRawInt > 0) {
            // Divides 1 shifted up by the fractional bits by the inverse raw to get the mass raw.
            // An inverse raw of 32768 (0.5) gives 2^32 / 32768 = 131072, which is mass 2. Zero
            // inverse mass gives mass 0.
            result.RawValue = (FP._1.RawValue << FP.FRACTIONAL_BITS) / _massInverseRawInt;
          }
        }
        return result;
      }
    }
    public Boolean IsKinematic {
      get {
        return (Config & ConfigFlags.IsKinematic) == ConfigFlags.IsKinematic;
      }
      set {
        if (value) {
          // Making a body kinematic wakes it and drops any pending force and torque.
          Config |= ConfigFlags.IsKinematic;

          WakeUpInternal();
          _force = default;
          _torque = default;
        } else {
          if (_massInverseRawInt != 0) {
            // The mask lists every flag except IsKinematic, so this clears only that bit and keeps
            // the rest.
            Config &= ConfigFlags.FreezeRotation |
            ConfigFlags.IsAllowedToSleep |
            ConfigFlags.IsAwakenedByForces |
            ConfigFlags.IsAwakenedByKinematics |
            ConfigFlags.ResetInertiaOnAdded |
            ConfigFlags.ResetCenterOfMassOnAdded |
            ConfigFlags.UseContinuousCollisionDetection;
          } else {
            // A body with zero inverse mass stays kinematic, because it has no mass to simulate
            // dynamically.
            Log.Warn("Trying to set a body without mass as non-kinematic. The body config is unchanged.");
          }
        }
      }
    }
    internal void InitBody(FP bodyMass, FP drag, FP angularDrag, ConfigFlags bodyConfig, FPVector2? centerOfMass = default(FPVector2?), NullableFP gravityScale = default(NullableFP)) {
      Config = bodyConfig;
      if (bodyMass.RawValue > 0) {
        // Mass 2 has raw 131072, and 2^32 / 131072 = 32768, the raw value of 0.5.
        _massInverseRawInt = (Int32)((FP._1.RawValue << FP.FRACTIONAL_BITS) / bodyMass.RawValue);
      } else {
        _massInverseRawInt = 0;
        // Zero or negative mass makes the body kinematic. The setter runs with Status still unset,
        // so its wake-up does nothing and Status is set to Active on the next line.
        IsKinematic = true;
      }

      Status = PhysicsCommon.PhysicsBodyStatus.Active;
      Drag = drag;
      AngularDrag = angularDrag;
      LastRotation.RawValue = 0;
      SleepTime.RawValue = 0;
      CenterOfMass = (centerOfMass ?? FPVector2.Zero);
      // The nullable scale is narrowed to Int32 raw; an absent scale means 1.
      _gravityScaleRawInt = gravityScale.HasValue ? (Int32)gravityScale.Value.RawValue : (Int32)FP._1.RawValue;
    }
    public void ResetInertia(FrameBase frame, EntityRef entity) {
      Assert.Check(frame.Has<PhysicsCollider2D>(entity), "Trying to reset body inertia, but {0} doesn't have a PhysicsCollider2D.", entity);
      // Zero inverse mass gives zero inverse inertia, so the body does not rotate in response to
      // torque.
      if (_massInverseRawInt == 0) {
        InertiaInverse.RawValue = 0;
      } else {
        PhysicsCollider2D* collider = frame.Unsafe.GetPointer<PhysicsCollider2D>(entity);
        // Mass times the shape's inertia factor about the current center of mass, multiplied as
        // raw values and shifted back by the fractional bits. The center of mass must therefore be
        // set before this runs, which is the order OnAdded follows.
        FP inertia = new FP { RawValue = Mass.RawValue * collider->Shape.CalculateInertiaFactor(frame, CenterOfMass).RawValue >> FP.FRACTIONAL_BITS };
        // A non-positive inertia gives zero inverse inertia instead of a division by zero.
        InertiaInverse.RawValue = inertia.RawValue > 0 ? (FP._1.RawValue << FP.FRACTIONAL_BITS) / inertia.RawValue : 0;
      }
    }
    public void ResetCenterOfMass(FrameBase f, EntityRef entity) {
      Assert.Check(f.Has<PhysicsCollider2D>(entity), "Trying to reset the body center of mass, but {0} doesn't have a PhysicsCollider2D.", entity);
      PhysicsCollider2D* collider = f.Unsafe.GetPointer<PhysicsCollider2D>(entity);
      // Uses the shape's centroid, so a collider must be present before calling; the assert only
      // checks this in builds where asserts are active.
      CenterOfMass = collider->Shape.Centroid;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ClearForce() {
      _force = default;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ClearTorque() {
      _torque = default;
    }
    internal void WakeUpInternal() {
      // Only a sleeping body changes state; an active body keeps its sleep timer.
      if (Status == PhysicsCommon.PhysicsBodyStatus.Asleep) {
        Status = PhysicsCommon.PhysicsBodyStatus.Active;
        SleepTime.RawValue = 0;
      }
    }
    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (PhysicsBody2D*)ptr;
      // Fields are written in their layout order; reading and writing must use the same order and
      // the same widths.
      serializer.Stream.Serialize((Byte*)&p->Config);
      serializer.Stream.Serialize((Byte*)&p->Status);
      serializer.Stream.Serialize(&p->_drag);
      serializer.Stream.Serialize(&p->_angularDrag);
      serializer.Stream.Serialize(&p->_massInverseRawInt);
      serializer.Stream.Serialize(&p->_gravityScaleRawInt);
      FP.Serialize(&p->InertiaInverse, serializer);
      FP.Serialize(&p->AngularVelocity, serializer);
      FP.Serialize(&p->_torque, serializer);
      FP.Serialize(&p->SleepTime, serializer);
      FP.Serialize(&p->LastRotation, serializer);
      FPVector2.Serialize(&p->Velocity, serializer);
      FPVector2.Serialize(&p->_force, serializer);
      FPVector2.Serialize(&p->LastPosition, serializer);
      FPVector2.Serialize(&p->CenterOfMass, serializer);
    }
    internal static unsafe void OnAdded(FrameBase f, EntityRef entity, void* component) {
      PhysicsBody2D* body = (PhysicsBody2D*)component;
      // Center of mass is reset before inertia because ResetInertia computes about CenterOfMass.
      if ((body->Config & ConfigFlags.ResetCenterOfMassOnAdded) == ConfigFlags.ResetCenterOfMassOnAdded) {
        body->ResetCenterOfMass(f, entity);
      }

      if ((body->Config & ConfigFlags.ResetInertiaOnAdded) == ConfigFlags.ResetInertiaOnAdded) {
        body->ResetInertia(f, entity);
      }
    }
    internal static unsafe void OnRemoved(FrameBase f, EntityRef entity, void* component) {
    }
    [Serializable()]
    [Prototype(typeof(ConfigFlags))]
    public struct ConfigFlagsWrapper {
      /// <summary>
      /// The flags byte stored in a plain serializable form so prototypes can hold it.
      /// </summary>
      public Byte Value;
      public static implicit operator ConfigFlags(ConfigFlagsWrapper value) {
        return (ConfigFlags)value.Value;
      }
      public static implicit operator ConfigFlagsWrapper(ConfigFlags value) {
        return new ConfigFlagsWrapper {
          Value = (Byte)value
        };
      }
    }

    [Flags()]
    public enum ConfigFlags : byte {
      /// <summary>
      /// The sum 4 + 16 + 32 + 64: sleep allowed, woken by forces, and both reset-on-added flags.
      /// </summary>
      Default = 116,
      IsKinematic = 1,
      FreezeRotation = 2,
      IsAllowedToSleep = 4,
      IsAwakenedByForces = 64,
      IsAwakenedByKinematics = 8,
      ResetInertiaOnAdded = 16,
      ResetCenterOfMassOnAdded = 32,
      UseContinuousCollisionDetection = 128,
    }
  }
}

#endregion

#region PhysicsCallbacks2D.cs

namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum.Core;

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  internal unsafe struct PhysicsCallbacks2D : Quantum.IComponent {
    /// <summary>
    /// Byte size of the explicit layout: flags, the heap pointer to the entry buffer, count and
    /// capacity, four bytes each.
    /// </summary>
    public const Int32 SIZE = 16;
    /// <summary>
    /// Capacity of the first allocation; later growth doubles it, giving 4, 8, 16 and so on.
    /// </summary>
    private const Int32 DEFAULT_LIST_CAPACITY = 4;
    [FieldOffset(0)]
    public CallbackFlags Flags;
    [FieldOffset(4)]
    [FramePrinter.PtrBuffer(typeof(PhysicsCommon.CollisionCallbackInfo), "_listCount")]
    private Ptr _listBufferPtr;
    [FieldOffset(8)]
    private Int32 _listCount;
    [FieldOffset(12)]
    private Int32 _listCapacity;
    /// <summary>
    /// Returns the buffer with room for one more entry, growing it only when count has reached
    /// capacity. A zero pointer offset means no buffer has been allocated yet.
    /// </summary>
    private PhysicsCommon.CollisionCallbackInfo* EnsureListCapacity(FrameBase f) {
      if (_listCount == _listCapacity) {
        if (_listBufferPtr.Offset != 0) {
          Assert.Check(_listCount > 0);
          Assert.Check(_listCapacity > 0);
          var list = (PhysicsCommon.CollisionCallbackInfo*)f.TrackedHeap.Void(_listBufferPtr);
          // Grows the tracked-heap array to double capacity and stores the pointer to the returned
          // array.
          list = f.TrackedHeap.ExpandArray<PhysicsCommon.CollisionCallbackInfo>(list, _listCapacity, _listCapacity * 2);
          _listCapacity *= 2;
          _listBufferPtr = f.TrackedHeap.Void(list);
        } else {
          Assert.Check(_listCount == 0);
          Assert.Check(_listCapacity == 0);
          _listCapacity = DEFAULT_LIST_CAPACITY;
          _listBufferPtr = f.TrackedHeap.AllocateAndClearPtr(sizeof(PhysicsCommon.CollisionCallbackInfo) * DEFAULT_LIST_CAPACITY);
        }
      }


      return (PhysicsCommon.CollisionCallbackInfo*)f.TrackedHeap.Void(_listBufferPtr);
    }
    /// <summary>
    /// Records a new contact with an entity, marked active for this step.
    /// </summary>
    internal void AddCollision(FrameBase f, EntityRef entity) {
      // Takes the slot at the current count and then increments the count.
      var info = EnsureListCapacity(f) + _listCount++;
      *info = default;
      info->Entity   = entity;
      info->IsActive = true;
    }
    /// <summary>
    /// Records a new contact with a map static collider, keeping whether that collider is a trigger.
    /// </summary>
    internal void AddCollision(FrameBase f, AssetGuid mapGuid, Int32 staticColliderIndex, Boolean isStaticTrigger) {
      var info = EnsureListCapacity(f) + _listCount++;
      *info = default;
      info->IsStatic            = true;
      info->IsStaticTrigger     = isStaticTrigger;
      info->StaticColliderIndex = staticColliderIndex;
      info->MapGuid             = mapGuid;
      info->IsActive            = true;
    }
    public Boolean IsCollidingWith(FrameBase f, EntityRef entity, out Int32 index) {
      if (_listCount > 0) {
        Assert.Check(_listBufferPtr.Offset != 0);
        var currentEntry = (PhysicsCommon.CollisionCallbackInfo*)f.TrackedHeap.Void(_listBufferPtr);
        for (var i = 0; i < _listCount; i++, currentEntry++) {
          // Matches by raw entity value; static entries are checked with the overload below.
          if (currentEntry->Entity.Raw == entity.Raw) {
            Assert.Check(!currentEntry->IsStatic);
            index = i;
            return true;
          }
        }
      }
      index = -1;
      return false;
    }
    public Boolean IsCollidingWith(FrameBase f, AssetGuid mapGuid, Int32 staticColliderId, out Int32 index) {
      if (_listCount > 0) {
        Assert.Check(_listBufferPtr.Offset != 0);
        var currentEntry = (PhysicsCommon.CollisionCallbackInfo*)f.TrackedHeap.Void(_listBufferPtr);
        for (var i = 0; i < _listCount; i++, currentEntry++) {
          // A static contact matches only when index and map guid both agree, since the same index
          // can exist in different maps.
          if (currentEntry->IsStatic && currentEntry->StaticColliderIndex == staticColliderId && currentEntry->MapGuid.Value == mapGuid.Value) {
            index = i;
            return true;
          }
        }
      }
      index = -1;
      return false;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void SetEntryIsActive(FrameBase f, Int32 entryIdx, Boolean isActive) {
      // The unsigned cast makes negative indices fail the same range check as indices past the
      // count.
      if ((UInt32)entryIdx >= _listCount) {
        throw new System.IndexOutOfRangeException(string.Format("Index {0} is out of valid range: [{1}, {2}).", entryIdx, 0, _listCount));
      }
      var bufferPtr = (PhysicsCommon.CollisionCallbackInfo*)f.TrackedHeap.Void(_listBufferPtr);
      bufferPtr[entryIdx].IsActive = isActive;
    }
    public Int32 ListCount {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return _listCount;
      }
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      internal set {
        // Setting the count never reallocates, so it can only shrink or move within the allocated
        // capacity.
        Assert.Check(value >= 0 && value <= _listCapacity);
        _listCount = value;
      }
    }
    public Ptr ListBufferPtr {
      get {
        return _listBufferPtr;
      }
    }
    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (PhysicsCallbacks2D*)ptr;
      serializer.Stream.Serialize((Int32*)&p->Flags);
      serializer.Stream.Serialize(&p->_listCount);
      serializer.Stream.Serialize(&p->_listCapacity);
      // The whole buffer, as raw bytes of its entries.
      if (serializer.PointerSerialize(&p->_listBufferPtr, out var key)) {
        // Serializes capacity entries, not just count, so the whole allocated buffer is written.
        var size = sizeof(PhysicsCommon.CollisionCallbackInfo) * p->_listCapacity;
        serializer.Stream.SerializeBuffer((Byte*)serializer.PointerResolve(key, size), size);
      }
    }
    /// <summary>
    /// The list starts empty: a value copied from another entity must not keep that entity's
    /// buffer, which is freed when that entity's component is removed.
    /// </summary>
    internal static unsafe void OnAdded(FrameBase f, EntityRef entity, void* component) {
      var callbacks = (PhysicsCallbacks2D*)component;
      callbacks->_listBufferPtr = default;
      callbacks->_listCount = 0;
      callbacks->_listCapacity = 0;
    }
    internal static unsafe void OnRemoved(FrameBase f, EntityRef entity, void* component) {
      var callbacks = (PhysicsCallbacks2D*)component;
      // Frees the buffer only when one was allocated, then clears the fields so the struct holds
      // no stale pointer.
      if (callbacks->_listBufferPtr.Offset != 0) {
        f.TrackedHeap.Free(callbacks->_listBufferPtr);
        callbacks->_listBufferPtr = default;
      }
      callbacks->_listCount = 0;
      callbacks->_listCapacity = 0;
    }
  }
}

#endregion

#region PhysicsCollider2D.cs

namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum.Core;

  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct PhysicsCollider2D : Quantum.IComponent {
    /// <summary>
    /// Byte size of the explicit layout; the shape starts at offset 16.
    /// </summary>
    public const Int32 SIZE = 80;
    [FieldOffset(0)]
    private Byte _isTrigger;
    [FieldOffset(1)]
    private Byte _disabled;
    [FieldOffset(2)]
    private Int16 _padding;
    [FieldOffset(4)]
    private Int32 _layer;
    [FieldOffset(8)]
    private AssetRefPhysicsMaterial _material;
    [FieldOffset(16)]
    public Shape2D Shape;
    public Int32 Layer {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return _layer;
      }
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set {
        Assert.Check(value >= 0 && value < PhysicsSceneSettings.LAYER_COUNT, "Layer '{0}' is out of valid range: [0, {1})", value, PhysicsSceneSettings.LAYER_COUNT);
        // The assert reports an out-of-range layer, and the clamp keeps the stored layer within 0
        // to LAYER_COUNT - 1.
        _layer = FPMath.Clamp(value, 0, PhysicsSceneSettings.LAYER_COUNT - 1);
      }
    }
    public Boolean IsTrigger {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return _isTrigger == 1;
      }
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set {
        _isTrigger = value ? (byte)1 : (byte)0;
      }
    }
    public AssetRefPhysicsMaterial Material {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return _material;
      }
    }
    public Boolean Enabled {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return _disabled == 0;
      }
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set {
        _disabled = value ? (byte)0 : (byte)1;
      }
    }
    public static PhysicsCollider2D Create(FrameBase f, Shape2D shape, PhysicsMaterial material = null, Boolean isTrigger = false, Int32 layer = 0) {
      var collider = new PhysicsCollider2D {
        IsTrigger = isTrigger,
        Layer = layer,
        _material = new AssetRefPhysicsMaterial { Id = material?.Guid ?? (AssetGuid)PhysicsMaterial.DEFAULT_ID },
      };
      // A compound shape is copied into a new persistent compound, so the collider owns its own
      // shape list separate from the argument's. OnRemoved frees that copy.
      if (shape._type == Shape2DType.Compound) {
        collider.Shape = Shape2D.CreatePersistentCompound();
        collider.Shape.Compound.CopyFrom(f, ref shape);
      } else {
        collider.Shape = shape;
      }

      return collider;
    }
    public static unsafe void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (PhysicsCollider2D*)ptr;
      serializer.Stream.Serialize(&p->_isTrigger);
      serializer.Stream.Serialize(&p->_disabled);
      serializer.Stream.Serialize(&p->_layer);
      // Only the material asset id is written; the asset itself is looked up elsewhere.
      serializer.Stream.Serialize(&p->_material.Id.Value);
      Shape2D.Serialize(&p->Shape, serializer);
    }
    internal static unsafe void OnAdded(FrameBase f, EntityRef entity, void* component) {
      // A collider on an entity without Transform2D is reported by assert but still added.
      Assert.Check(f.Has<Transform2D>(entity), "Adding a PhysicsCollider2D to {0}, but the entity does not have a Transform2D.", entity);
    }
    internal static unsafe void OnRemoved(FrameBase f, EntityRef entity, void* component) {
      var collider = (PhysicsCollider2D*)component;
      if (collider->Shape._type == Shape2DType.Compound) {
        Assert.Check(collider->Shape.Compound.IsPersistent);
        // Frees the persistent compound created in Create; non-compound shapes need no release.
        collider->Shape.Compound.FreePersistent(f, true);
      }
    }
  }
}

#endregion

#region ExitInfo2D.cs

namespace Quantum {
  using Photon.Deterministic;
  using Quantum;

  /// <summary>
  /// Data about a contact that ended, either with a map static collider or with another entity.
  /// </summary>
  public struct ExitInfo2D {
    private Map _map;
    private System.Int32 _staticIndex;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly EntityRef _entity;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly EntityRef _other;
    internal ExitInfo2D(Map map, EntityRef entity, System.Int32 staticIndex) {
      _map = map;
      _entity = entity;
      // A static exit has no other entity, so it stores EntityRef.None.
      _other = EntityRef.None;
      _staticIndex = staticIndex;
    }
    internal ExitInfo2D(Map map, EntityRef entity, EntityRef other) {
      _map = map;
      _entity = entity;
      _other = other;
      // An entity exit uses -1 as its static index.
      _staticIndex = -1;
    }
  }
}

#endregion

#region CollisionInfo2D.cs

namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Quantum;

  public struct CollisionInfo2D {
    private Map            _map;
    private Boolean        _isStatic;
    private Boolean        _isInverse;
    private unsafe Quantum.Physics2D.CollisionManifold2D* _manifold;
    private unsafe Quantum.Physics2D.Entry2D* _entryA;
    private unsafe Quantum.Physics2D.Entry2D* _entryB;
    public ContactPointIterator2D ContactPoints;
    internal unsafe CollisionInfo2D(Quantum.Physics2D.CollisionManifold2D* manifold, Quantum.Physics2D.Entry2D* entryA, Quantum.Physics2D.Entry2D* entryB, Map map, Boolean isStatic, Boolean isInverse) {
      // The entry pointers must be the ones the manifold names as A and B.
      Assert.Check((*entryA).Index == (*manifold).EntryIndexA, (*entryA).Index, (*manifold).EntryIndexA);
      Assert.Check((*entryB).Index == (*manifold).EntryIndexB, (*entryB).Index, (*manifold).EntryIndexB);
      _map       = map;
      _manifold  = manifold;
      _entryA    = entryA;
      _entryB    = entryB;
      _isStatic  = isStatic;
      _isInverse = isInverse;
      // The iterator shares the manifold pointer and the inverse flag, so its points come from the
      // same manifold.
      ContactPoints = new ContactPointIterator2D(manifold, isInverse);
    }
    public struct ContactPointIterator2D {
      private unsafe Quantum.Physics2D.CollisionManifold2D* _manifold;
      private Int32      _currentIndex;
      private Boolean    _isInverse;
      internal unsafe ContactPointIterator2D(Quantum.Physics2D.CollisionManifold2D* manifold, Boolean isInverse) {
        _manifold     = manifold;
        // Starts at -1, before the first contact point.
        _currentIndex = -1;
        _isInverse = isInverse;
      }
    }
  }
}

#endregion
