/*
 * Holds a rigid body's physics state in a fixed 184-byte explicit layout, mostly as 16.16
 * fixed-point raw integers in which 65536 means 1.0. InitBody fills in mass, drag, flags and
 * gravity scale. When the component is added, OnAdded may derive the center of mass and then the
 * inertia from the entity's PhysicsCollider3D, and GetWorldInertiaTensorInverse later rotates that
 * inertia into world space. Kinematic flag, status and inverse mass depend on each other: a body
 * with zero inverse mass is forced kinematic and stays so. Serialize streams the fields in layout
 * order and skips padding.
 */
using static Quantum.PhysicsCommon;

namespace Quantum
{
  using Photon.Deterministic;
  using System;
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System.Runtime.CompilerServices;
  using Quantum.Core;
  using Quantum.Physics3D;

  [StructLayout(LayoutKind.Explicit)]
  public struct PhysicsBody3D : IComponent
  {
    /// <summary>
    /// The last field, AngularVelocity at offset 160, is an FPVector3 of 24 bytes (offsets 88, 112,
    /// 136 and 160 are 24 apart), so the layout ends at 184.
    /// </summary>
    public const int SIZE = 184;
    private const int DRAG_PRECISION = 10;

    [FieldOffset(0)]
    internal ConfigFlags Config;

    [FieldOffset(1)]
    public RotationFreezeFlags RotationFreeze;

    [FieldOffset(2)]
    internal PhysicsBodyStatus Status;

    [FieldOffset(3)]
    private Byte _padding1;

    /// <summary>
    /// Drag stored as its FP raw value shifted right by 6 bits so that it fits 16 bits; see Drag.
    /// </summary>
    [FieldOffset(4)]
    private UInt16 _drag;

    [FieldOffset(6)]
    private UInt16 _angularDrag;

    /// <summary>
    /// Raw fixed-point sleep timer; WakeUpInternal sets it back to 0 when a sleeping body wakes.
    /// </summary>
    [FieldOffset(8)]
    internal Int32 _sleepTimeRawInt;

    /// <summary>
    /// Raw fixed-point 1/mass. 0 marks a body without mass: InitBody makes such a body kinematic,
    /// the IsKinematic setter refuses to clear that flag, and ResetInertia gives it zero inverse
    /// inertia.
    /// </summary>
    [FieldOffset(12)]
    internal Int32 _massInverseRawInt;

    /// <summary>
    /// Raw fixed-point gravity multiplier; InitBody defaults it to 65536, which is 1.0.
    /// </summary>
    [FieldOffset(16)]
    internal Int32 _gravityScaleRawInt;

    [FieldOffset(20)]
    private Int32 _padding2;

    private const int FirstVector3RawInt = 24;

    /// <summary>
    /// Per-axis local inverse inertia as raw ints, written by ResetInertia and read by
    /// GetWorldInertiaTensorInverse. Its address starts the 16-int block that Serialize copies in a
    /// loop, so the fields from here up to offset 88 must stay contiguous Int32 values.
    /// </summary>
    [FieldOffset(24)]
    internal FPVector3RawInt _inertiaTensorInverse;

    [FieldOffset(36)]
    internal FPVector3RawInt _centerOfMass;

    [FieldOffset(48)]
    internal FPVector3RawInt _angularImpulse;

    [FieldOffset(60)]
    internal FPVector3RawInt _lastPosition;

    /// <summary>
    /// InitBody sets this to the identity rotation.
    /// </summary>
    [FieldOffset(72)]
    internal FPQuaternionRawInt _lastRotation;

    private const int FirstVector3 = 88;

  #region Public Properties

    /// <summary>
    /// Accumulated non-gravity-related forces.
    /// </summary>
    [FieldOffset(88)]
    private FPVector3 _force;

    /// <summary>
    /// Accumulated non-gravity-related forces.
    /// </summary>
    public FPVector3 Force
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _force;
    }

    /// <summary>
    /// Accumulated torque.
    /// </summary>
    [FieldOffset(112)]
    private FPVector3 _torque;

    /// <summary>
    /// Accumulated torque.
    /// </summary>
    public FPVector3 Torque
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _torque;
    }

    [FieldOffset(136)]
    public FPVector3 Velocity;

    [FieldOffset(160)]
    public FPVector3 AngularVelocity;

    /// <summary>
    /// Determines whether this instance is enabled.
    /// </summary>
    /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
    public Boolean Enabled
    {
      // Only a status of None counts as disabled; Active and Asleep bodies are both enabled.
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => Status != PhysicsBodyStatus.None;
    }

    public Boolean IsSleeping
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => Status == PhysicsBodyStatus.Asleep;
    }

    public Boolean UseContinuousCollisionDetection
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (Config & ConfigFlags.UseContinuousCollisionDetection) == ConfigFlags.UseContinuousCollisionDetection;
    }

    /// <summary>
    /// Worked example: drag 0.5 has raw 32768. The setter stores 32768 &gt;&gt; 6 = 512 and the
    /// getter returns 512 &lt;&lt; 6 = 32768. The lowest 6 raw bits are lost, and because the
    /// stored value is 16 bits, only values up to raw 65535 &lt;&lt; 6 = 4194240 (about 63.999)
    /// round-trip.
    /// </summary>
    public FP Drag
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => new FP { RawValue = _drag << 6 };
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => _drag = (UInt16)(value.RawValue >> 6);
    }

    /// <summary>
    /// Uses the same 6-bit shift encoding and range as Drag.
    /// </summary>
    public FP AngularDrag
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => new FP { RawValue = _angularDrag << 6 };
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => _angularDrag = (UInt16)(value.RawValue >> 6);
    }

    /// <summary>
    /// Gets the center of mass in local coordinates.
    /// </summary>
    /// <value>The center of mass.</value>
    public FPVector3 CenterOfMass
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (FPVector3)_centerOfMass;
    }

    public Boolean IsKinematic
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (Config & ConfigFlags.IsKinematic) == ConfigFlags.IsKinematic;

      // Setting true ORs in the flag, wakes a sleeping body and clears accumulated force and
      // torque. Setting false clears the flag only when the body has mass; otherwise it logs a
      // warning and the body stays kinematic.
      set
      {
        if (value)
        {
          // Set to kinematic
          Config |= ConfigFlags.IsKinematic;
          WakeUpInternal();
          _force = default;
          _torque = default;
        }
        else
        {
          if (_massInverseRawInt != 0)
          {
            unchecked
            {
              Config &= ~ConfigFlags.IsKinematic;
            }
          }
          else
          {
            Log.Warn("Trying to set a body without mass as non-kinematic. The body config remains unchanged.");
          }
        }
      }
    }

    #endregion
    
    #region Internal Methods

    /// <summary>
    /// Sets up a body from its authoring values. centerOfMass defaults to zero and gravity scale to
    /// 1.0 when they are not given, and the status ends as Active whichever mass branch runs.
    /// </summary>
    internal void InitBody(FP bodyMass, FP drag, FP angularDrag, ConfigFlags bodyConfig, RotationFreezeFlags rotationFlags, FPVector3? centerOfMass = null, NullableFP gravityScale = default)
    {
      // Config must be assigned before the mass branch, because that branch ORs IsKinematic into
      // it; assigning Config later would overwrite the forced flag.
      Config = bodyConfig;
      if (bodyMass.RawValue > 0)
      {
        // 2^32 divided by the raw mass gives the raw value of 1/mass. Example: mass 2.0 has raw
        // 131072, and 4294967296 / 131072 = 32768, which is 0.5.
        _massInverseRawInt = (Int32)(4294967296L / bodyMass.RawValue);
      }
      else
      {
        // A mass of zero or below becomes zero inverse mass, and the body is forced kinematic.
        // That also wakes it if asleep and clears force and torque.
        _massInverseRawInt = 0;
        IsKinematic = true;
      }
      
      Status = PhysicsBodyStatus.Active;
      _lastRotation = (FPQuaternionRawInt)FPQuaternion.Identity;

      Drag = drag;
      AngularDrag = angularDrag;

      RotationFreeze = rotationFlags;

      _centerOfMass = (FPVector3RawInt)centerOfMass.GetValueOrDefault();
      // 65536 is the raw value of 1.0, so an unset gravity scale means unscaled gravity.
      _gravityScaleRawInt = gravityScale.HasValue ? (Int32)gravityScale.Value.RawValue : 65536;
    }

    /// <summary>
    /// Recalculates the local inertia based on the entity's <see cref="PhysicsCollider3D"/> and <see cref="PhysicsBody3D.CenterOfMass"/>.
    /// </summary>
    public unsafe void ResetInertia(FrameBase frame, EntityRef entity)
    {
      Assert.Check(frame.Has<PhysicsCollider3D>(entity), "Trying to reset body inertia, but {0} doesn't have a PhysicsCollider3D.", entity);

      // Massless bodies get zero inverse inertia and return before the collider's shape is read.
      if (_massInverseRawInt == 0)
      {
        _inertiaTensorInverse = default;
        return;
      }

      var shape = frame.Unsafe.GetPointer<PhysicsCollider3D>(entity)->Shape;
      var centroid = CenterOfMass;
      // The factors are taken about the current CenterOfMass, so the center of mass must be set
      // before this call; OnAdded keeps that order.
      var localInertiaTensorFactor = shape.CalculateInertiaTensorFactor(frame, centroid);
      // Shifting the raw inverse mass left by 16 makes a raw-by-raw division give a raw
      // fixed-point quotient. Example: inverse mass 0.5 (raw 32768) becomes 2147483648, and
      // dividing by a factor of 2.0 (raw 131072) gives 16384, which is 0.25.
      var massInverseRaw = ((Int64)_massInverseRawInt) << 16;
      // An axis whose factor is zero or negative gets zero inverse inertia instead of a division.
      _inertiaTensorInverse.RawIntX = (localInertiaTensorFactor.X.RawValue > 0) ? (Int32)(massInverseRaw / localInertiaTensorFactor.X.RawValue) : 0;
      _inertiaTensorInverse.RawIntY = (localInertiaTensorFactor.Y.RawValue > 0) ? (Int32)(massInverseRaw / localInertiaTensorFactor.Y.RawValue) : 0;
      _inertiaTensorInverse.RawIntZ = (localInertiaTensorFactor.Z.RawValue > 0) ? (Int32)(massInverseRaw / localInertiaTensorFactor.Z.RawValue) : 0;
    }

    /// <summary>
    /// Resets the center of mass based on the <see cref="PhysicsCollider3D.Shape"/> (based on the shape centroid).
    /// </summary>
    public unsafe void ResetCenterOfMass(FrameBase f, EntityRef entity)
    {
      Assert.Check(f.Has<PhysicsCollider3D>(entity), "Trying to reset the body center of mass, but {0} doesn't have a PhysicsCollider3D.", entity);
      var shape = f.Unsafe.GetPointer<PhysicsCollider3D>(entity)->Shape;
      // The center of mass becomes the shape's centroid; inertia is not recomputed here.
      _centerOfMass = (FPVector3RawInt)shape.Centroid;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ClearForce()
    {
      _force = default;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ClearTorque()
    {
      // Besides the torque, this also zeroes the accumulated angular impulse.
      _angularImpulse = default;
      _torque = default;
    }

    /// <summary>
    /// Serializable byte holder for ConfigFlags that converts implicitly in both directions; it is
    /// the prototype type for the flags.
    /// </summary>
    [Serializable]
    [Quantum.Prototypes.Prototype(typeof(ConfigFlags))]
    public struct ConfigFlagsWrapper
    {
      public byte Value;

      public static implicit operator ConfigFlags(ConfigFlagsWrapper value) => (ConfigFlags)value.Value;
      public static implicit operator ConfigFlagsWrapper(ConfigFlags value) => new ConfigFlagsWrapper() { Value = (byte)value };
    }

    [Flags]
    public enum ConfigFlags : byte
    {
      /// <summary>
      /// Default enables sleeping, waking by forces and both on-add resets, but not kinematic mode,
      /// waking by kinematics or continuous collision detection. Its byte value is 2 | 32 | 8 | 16
      /// = 58.
      /// </summary>
      Default = IsAllowedToSleep | IsAwakenedByForces | ResetInertiaOnAdded | ResetCenterOfMassOnAdded,
      IsKinematic = 1 << 0,
      IsAllowedToSleep = 1 << 1,
      IsAwakenedByKinematics = 1 << 2,
      ResetInertiaOnAdded = 1 << 3,
      ResetCenterOfMassOnAdded = 1 << 4,
      IsAwakenedByForces = 1 << 5,
      UseContinuousCollisionDetection = 1 << 6
    }

    /// <summary>
    /// Produces R·D·Rᵀ, where R is the rotation matrix of q and D is the diagonal local inverse
    /// inertia. The matrix uses the 1 - 2(y²+z²) form, which is a rotation only when q is a unit
    /// quaternion.
    /// </summary>
    internal void GetWorldInertiaTensorInverse(FPQuaternion q, out FPMatrix3x3 m)
    {
      // Each component is doubled once here, so the products below give the doubled terms such as
      // 2xy directly.
      var q0Sqlr2 = q.X.RawValue << 1;
      var q1Sqlr2 = q.Y.RawValue << 1;
      var q2Sqlr2 = q.Z.RawValue << 1;

      // Raw-by-raw products are shifted right by 16 to get back to fixed point. Example: x = 0.5
      // (raw 32768) gives 32768 * 65536 >> 16 = 32768, which is 2x² = 0.5.
      var q0Sq = (q.X.RawValue * q0Sqlr2) >> 16;
      var q1Sq = (q.Y.RawValue * q1Sqlr2) >> 16;
      var q2Sq = (q.Z.RawValue * q2Sqlr2) >> 16;

      var q0q1 = (q.X.RawValue * q1Sqlr2) >> 16;
      var q0q2 = (q.X.RawValue * q2Sqlr2) >> 16;
      var q1q2 = (q.Y.RawValue * q2Sqlr2) >> 16;

      var q3q0 = (q.W.RawValue * q0Sqlr2) >> 16;
      var q3q1 = (q.W.RawValue * q1Sqlr2) >> 16;
      var q3q2 = (q.W.RawValue * q2Sqlr2) >> 16;

      FPMatrix3x3 rotationMatrix = default;
      // With the identity quaternion (0, 0, 0, 1), every squared and cross term is 0, so the
      // diagonal entries are 1 and all others are 0.
      rotationMatrix.M00.RawValue = FP.RAW_ONE - (q1Sq + q2Sq);
      rotationMatrix.M10.RawValue = q0q1 + q3q2;
      rotationMatrix.M20.RawValue = q0q2 - q3q1;
      rotationMatrix.M01.RawValue = q0q1 - q3q2;
      rotationMatrix.M11.RawValue = FP.RAW_ONE - (q0Sq + q2Sq);
      rotationMatrix.M21.RawValue = q1q2 + q3q0;
      rotationMatrix.M02.RawValue = q0q2 + q3q1;
      rotationMatrix.M12.RawValue = q1q2 - q3q0;
      rotationMatrix.M22.RawValue = FP.RAW_ONE - (q0Sq + q1Sq);

      FPMatrix3x3 localInertiaTensorInverse = default;
      // This matrix holds R·D: entries whose second index is 0 are scaled by the X inverse
      // inertia, index 1 by Y and index 2 by Z.
      localInertiaTensorInverse.M00.RawValue = (_inertiaTensorInverse.RawIntX * rotationMatrix.M00.RawValue) >> 16;
      localInertiaTensorInverse.M10.RawValue = (_inertiaTensorInverse.RawIntX * rotationMatrix.M10.RawValue) >> 16;
      localInertiaTensorInverse.M20.RawValue = (_inertiaTensorInverse.RawIntX * rotationMatrix.M20.RawValue) >> 16;
      localInertiaTensorInverse.M01.RawValue = (_inertiaTensorInverse.RawIntY * rotationMatrix.M01.RawValue) >> 16;
      localInertiaTensorInverse.M11.RawValue = (_inertiaTensorInverse.RawIntY * rotationMatrix.M11.RawValue) >> 16;
      localInertiaTensorInverse.M21.RawValue = (_inertiaTensorInverse.RawIntY * rotationMatrix.M21.RawValue) >> 16;
      localInertiaTensorInverse.M02.RawValue = (_inertiaTensorInverse.RawIntZ * rotationMatrix.M02.RawValue) >> 16;
      localInertiaTensorInverse.M12.RawValue = (_inertiaTensorInverse.RawIntZ * rotationMatrix.M12.RawValue) >> 16;
      localInertiaTensorInverse.M22.RawValue = (_inertiaTensorInverse.RawIntZ * rotationMatrix.M22.RawValue) >> 16;

      // Each entry m[i][j] sums R[i][k]·(R·D)[j][k] over k, which equals (R·D·Rᵀ)[i][j]. Each
      // product is shifted back to fixed point before the sum.
      m.M00.RawValue = ((rotationMatrix.M00.RawValue * localInertiaTensorInverse.M00.RawValue) >> 16) + ((rotationMatrix.M01.RawValue * localInertiaTensorInverse.M01.RawValue) >> 16) + ((rotationMatrix.M02.RawValue * localInertiaTensorInverse.M02.RawValue) >> 16);
      m.M01.RawValue = ((rotationMatrix.M00.RawValue * localInertiaTensorInverse.M10.RawValue) >> 16) + ((rotationMatrix.M01.RawValue * localInertiaTensorInverse.M11.RawValue) >> 16) + ((rotationMatrix.M02.RawValue * localInertiaTensorInverse.M12.RawValue) >> 16);
      m.M02.RawValue = ((rotationMatrix.M00.RawValue * localInertiaTensorInverse.M20.RawValue) >> 16) + ((rotationMatrix.M01.RawValue * localInertiaTensorInverse.M21.RawValue) >> 16) + ((rotationMatrix.M02.RawValue * localInertiaTensorInverse.M22.RawValue) >> 16);
      m.M10.RawValue = ((rotationMatrix.M10.RawValue * localInertiaTensorInverse.M00.RawValue) >> 16) + ((rotationMatrix.M11.RawValue * localInertiaTensorInverse.M01.RawValue) >> 16) + ((rotationMatrix.M12.RawValue * localInertiaTensorInverse.M02.RawValue) >> 16);
      m.M11.RawValue = ((rotationMatrix.M10.RawValue * localInertiaTensorInverse.M10.RawValue) >> 16) + ((rotationMatrix.M11.RawValue * localInertiaTensorInverse.M11.RawValue) >> 16) + ((rotationMatrix.M12.RawValue * localInertiaTensorInverse.M12.RawValue) >> 16);
      m.M12.RawValue = ((rotationMatrix.M10.RawValue * localInertiaTensorInverse.M20.RawValue) >> 16) + ((rotationMatrix.M11.RawValue * localInertiaTensorInverse.M21.RawValue) >> 16) + ((rotationMatrix.M12.RawValue * localInertiaTensorInverse.M22.RawValue) >> 16);
      m.M20.RawValue = ((rotationMatrix.M20.RawValue * localInertiaTensorInverse.M00.RawValue) >> 16) + ((rotationMatrix.M21.RawValue * localInertiaTensorInverse.M01.RawValue) >> 16) + ((rotationMatrix.M22.RawValue * localInertiaTensorInverse.M02.RawValue) >> 16);
      m.M21.RawValue = ((rotationMatrix.M20.RawValue * localInertiaTensorInverse.M10.RawValue) >> 16) + ((rotationMatrix.M21.RawValue * localInertiaTensorInverse.M11.RawValue) >> 16) + ((rotationMatrix.M22.RawValue * localInertiaTensorInverse.M12.RawValue) >> 16);
      m.M22.RawValue = ((rotationMatrix.M20.RawValue * localInertiaTensorInverse.M20.RawValue) >> 16) + ((rotationMatrix.M21.RawValue * localInertiaTensorInverse.M21.RawValue) >> 16) + ((rotationMatrix.M22.RawValue * localInertiaTensorInverse.M22.RawValue) >> 16);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WakeUpInternal()
    {
      // Only a sleeping body changes; an Active or disabled (None) body is left as it is.
      if (Status == PhysicsBodyStatus.Asleep)
      {
        Status            = PhysicsBodyStatus.Active;
        _sleepTimeRawInt  = 0;
      }
    }

    /// <summary>
    /// The center of mass is reset before the inertia because ResetInertia computes its factors
    /// about CenterOfMass. In the opposite order, the inertia would use the previous center. Both
    /// steps run only when their flag is set, and both need the entity's PhysicsCollider3D.
    /// </summary>
    internal static unsafe void OnAdded(FrameBase f, EntityRef entity, void* component)
    {
      var body = (PhysicsBody3D*)component;
      if ((body->Config & ConfigFlags.ResetCenterOfMassOnAdded) == ConfigFlags.ResetCenterOfMassOnAdded)
      {
        body->ResetCenterOfMass(f, entity);
      }

      if ((body->Config & ConfigFlags.ResetInertiaOnAdded) == ConfigFlags.ResetInertiaOnAdded)
      {
        body->ResetInertia(f, entity);
      }
    }

    internal static unsafe void OnRemoved(FrameBase f, EntityRef entity, void* component) { }

    /// <summary>
    /// Streams the fields in layout order and skips both padding fields.
    /// </summary>
    public static unsafe void Serialize(void* ptr, FrameSerializer serializer)
    {
      var p = (PhysicsBody3D*)ptr;
      // The three flag and status fields are passed as byte pointers, so each is streamed as a
      // single byte.
      serializer.Stream.Serialize((Byte*)&p->Config);
      serializer.Stream.Serialize((Byte*)&p->RotationFreeze);
      serializer.Stream.Serialize((Byte*)&p->Status);
      serializer.Stream.Serialize(&p->_drag);
      serializer.Stream.Serialize(&p->_angularDrag);
      serializer.Stream.Serialize(&p->_sleepTimeRawInt);
      serializer.Stream.Serialize(&p->_massInverseRawInt);
      serializer.Stream.Serialize(&p->_gravityScaleRawInt);
      // The four raw-int vectors and the raw-int quaternion, offsets 24 to 87, are 16 Int32 values.
      var rawInts = (Int32*)&p->_inertiaTensorInverse;
      for (Int32 i = 0; i < 16; ++i)
      {
        serializer.Stream.Serialize(rawInts + i);
      }
      // The four full-precision vectors from offset 88 onward go through FPVector3's own
      // serializer.
      FPVector3.Serialize(&p->_force, serializer);
      FPVector3.Serialize(&p->_torque, serializer);
      FPVector3.Serialize(&p->Velocity, serializer);
      FPVector3.Serialize(&p->AngularVelocity, serializer);
    }
  #endregion
  }
}
