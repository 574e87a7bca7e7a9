/*
 * Fixed-layout value types for deterministic simulation frames. Each pins its fields at explicit
 * byte offsets, gives the total byte size in SIZE, and computes its hash by starting from a seed
 * that differs per type and folding in each field as hash * 31 + value, with unchecked arithmetic
 * so overflow wraps. Several types also have a static Serialize that takes a raw pointer and
 * streams the fields through a FrameSerializer. SimpleAABB adds rectangle geometry in which Y
 * grows upward. RuntimePhysics combines its tuning values with the entity's PhysicsModifierInfo
 * and the active jump to give acceleration, friction, gravity and fall speed for each frame.
 */
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Axis-aligned rectangle given by its top-left and bottom-right corners.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct SimpleAABB {
    /// <summary>
    /// Byte size of the layout: BottomRight starts at 16, right after the 16-byte TopLeft.
    /// </summary>
    public const Int32 SIZE = 32;
    [FieldOffset(0)]
    public FPVector2 TopLeft;
    [FieldOffset(16)]
    public FPVector2 BottomRight;
    /// <summary>The empty rectangle: callers return and compare against it when nothing was found.</summary>
    public static SimpleAABB Default => default;
    /// <summary>
    /// Stores the corners as given, without ordering them. If the corners are swapped, Width or
    /// Height comes out negative, and Inside can never hold on that axis.
    /// </summary>
    public SimpleAABB(FPVector2 topLeft, FPVector2 bottomRight) {
      TopLeft = topLeft;
      BottomRight = bottomRight;
    }
    /// <summary>
    /// The other two corners are built from one coordinate of each stored corner.
    /// </summary>
    public FPVector2 TopRight => new FPVector2(BottomRight.X, TopLeft.Y);
    public FPVector2 BottomLeft => new FPVector2(TopLeft.X, BottomRight.Y);
    /// <summary>
    /// Example: TopLeft (0,4) and BottomRight (6,0) give Center (3,2), Left (0,2), Right (6,2) and
    /// Top (3,4).
    /// </summary>
    public FPVector2 Center => (TopLeft + BottomRight) * FP._0_50;
    /// <summary>Middle of the left, right and top sides (Y grows upward).</summary>
    public FPVector2 Left => new FPVector2(TopLeft.X, Center.Y);
    public FPVector2 Right => new FPVector2(BottomRight.X, Center.Y);
    public FPVector2 Top => new FPVector2(Center.X, TopLeft.Y);
    public FP Width => BottomRight.X - TopLeft.X;
    /// <summary>
    /// TopLeft.Y minus BottomRight.Y, because the top has the larger Y; for the example above,
    /// Height is 4 - 0 = 4 and Width is 6.
    /// </summary>
    public FP Height => TopLeft.Y - BottomRight.Y;
    /// <summary>True when the point lies in the rectangle, borders included.</summary>
    public bool Inside(FPVector2 point) {
      // All four comparisons are inclusive, so the point (6,2) on the right edge of (0,4)-(6,0)
      // counts as inside.
      return point.X >= TopLeft.X && point.X <= BottomRight.X && point.Y <= TopLeft.Y && point.Y >= BottomRight.Y;
    }
    /// <summary>True when the rectangles overlap, touching borders included.</summary>
    public bool Intersects(SimpleAABB other) {
      // Checks for overlap on each axis separately. Example: (0,4)-(6,0) and (6,2)-(8,1) share
      // only the line x = 6. The test still returns true, since 0 <= 8, 6 >= 6, 4 >= 1 and 0 <= 2.
      return TopLeft.X <= other.BottomRight.X && BottomRight.X >= other.TopLeft.X && TopLeft.Y >= other.BottomRight.Y && BottomRight.Y <= other.TopLeft.Y;
    }
    /// <summary>
    /// Exact comparison of both corners. Default equals any rectangle whose two corners are both
    /// default vectors.
    /// </summary>
    public static bool operator ==(SimpleAABB a, SimpleAABB b) => a.TopLeft == b.TopLeft && a.BottomRight == b.BottomRight;
    public static bool operator !=(SimpleAABB a, SimpleAABB b) => !(a == b);
    public override bool Equals(object obj) => obj is SimpleAABB other && this == other;
    /// <summary>
    /// Folds in the same two fields that == compares, so rectangles that compare equal also hash
    /// equal.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1051;
        hash = hash * 31 + BottomRight.GetHashCode();
        hash = hash * 31 + TopLeft.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// The physics values an entity runs with, copied from its PhysicsData and then changed at runtime.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct RuntimePhysics {
    /// <summary>
    /// CrowdPushEnabled sits at offset 0, and the FP fields follow in 8-byte steps from 8 up to
    /// 232, which gives 240 bytes.
    /// </summary>
    public const Int32 SIZE = 240;
    [FieldOffset(0)]
    public QBoolean CrowdPushEnabled;
    [FieldOffset(8)]
    public FP AirAcceleration;
    [FieldOffset(16)]
    public FP AirExtraFrictionFactor;
    [FieldOffset(24)]
    public FP AirExtraFrictionThresholdMax;
    [FieldOffset(32)]
    public FP AirExtraFrictionThresholdMin;
    [FieldOffset(40)]
    public FP AirFriction;
    [FieldOffset(48)]
    public FP AirSpeed;
    [FieldOffset(56)]
    public FP CrowdPushMaxForce;
    [FieldOffset(64)]
    public FP CrowdPushMinForce;
    [FieldOffset(72)]
    public FP CrowdPushRadius;
    [FieldOffset(80)]
    public FP FallSpeed;
    [FieldOffset(88)]
    public FP FloorRotationInfluence;
    [FieldOffset(96)]
    public FP FloorRotationSpeed;
    [FieldOffset(104)]
    public FP Gravity;
    [FieldOffset(112)]
    public FP GravityMultiplier;
    [FieldOffset(120)]
    public FP GroundAcceleration;
    [FieldOffset(128)]
    public FP GroundExtraFrictionFactor;
    [FieldOffset(136)]
    public FP GroundExtraFrictionThresholdMax;
    [FieldOffset(144)]
    public FP GroundExtraFrictionThresholdMin;
    [FieldOffset(152)]
    public FP GroundFriction;
    [FieldOffset(160)]
    public FP GroundFrictionStep;
    [FieldOffset(168)]
    public FP HitStunAirFriction;
    [FieldOffset(176)]
    public FP HitStunFallSpeed;
    [FieldOffset(184)]
    public FP HitStunGravity;
    [FieldOffset(192)]
    public FP HitStunGroundFriction;
    [FieldOffset(200)]
    public FP KnockbackDecay;
    [FieldOffset(208)]
    public FP RunSpeed;
    [FieldOffset(216)]
    public FP TargetGroundFriction;
    [FieldOffset(224)]
    public FP WalkFastSpeed;
    [FieldOffset(232)]
    public FP WalkSlowSpeed;
    /// <summary>
    /// Reads PhysicsModifier from the modifier target that EntityUtils finds for the entity. If
    /// there is none, it builds a neutral modifier with all four multipliers set to 1, so the
    /// Calculate methods pass their values through unchanged. Each Calculate method calls this
    /// again rather than caching the result.
    /// </summary>
    static PhysicsModifierInfo Modifier(Frame frame, EntityRef entity) {
      return EntityUtils.TryGetEntityModifierTarget(frame, entity, out var target) ? target->PhysicsModifier
        : new PhysicsModifierInfo { AccelerationMultiplier = FP._1, DecelerationMultiplier = FP._1, GravityMultiplier = FP._1, VelocityMultiplier = FP._1 };
    }
    /// <summary>
    /// The result is the modifier's velocity multiplier alone, which is 1 without a modifier
    /// target; the tuning fields play no part.
    /// </summary>
    public FP CalculateVelocityMultiplier(Frame frame, EntityRef entity, PhysicsBody* body) {
      return Modifier(frame, entity).VelocityMultiplier;
    }
    public FP CalculateAcceleration(Frame frame, EntityRef entity, PhysicsBody* body) {
      // Example: a grounded body with GroundAcceleration 20 and an AccelerationMultiplier of 0.5
      // gets 10.
      return (body->Grounded ? GroundAcceleration : AirAcceleration) * Modifier(frame, entity).AccelerationMultiplier;
    }
    /// <summary>
    /// Ground or air friction (hit-stun values while stunned), times the extra-friction factor while
    /// the horizontal speed lies between the two thresholds.
    /// </summary>
    public FP CalculateDeceleration(Frame frame, EntityRef entity, PhysicsBody* body, bool hitStunned) {
      // Only the horizontal speed, with its sign dropped, decides whether the extra-friction band
      // applies.
      var speed = FPMath.Abs(body->GetVelocity().X);
      FP friction;
      if (body->Grounded) {
        friction = hitStunned ? HitStunGroundFriction : GroundFriction;
        // Both thresholds are inclusive. Example: GroundFriction 10, band 2..5, factor 3 and X
        // velocity -4 give 30, which the modifier's DecelerationMultiplier then scales. If Min is
        // greater than Max, the band never matches.
        if (speed >= GroundExtraFrictionThresholdMin && speed <= GroundExtraFrictionThresholdMax) friction *= GroundExtraFrictionFactor;
      } else {
        // Airborne bodies use the air values and the air band in the same way; hitStunned only
        // swaps the base friction, not the band.
        friction = hitStunned ? HitStunAirFriction : AirFriction;
        if (speed >= AirExtraFrictionThresholdMin && speed <= AirExtraFrictionThresholdMax) friction *= AirExtraFrictionFactor;
      }
      return friction * Modifier(frame, entity).DecelerationMultiplier;
    }
    /// <summary>Gravity times the runtime, modifier and active-jump multipliers.</summary>
    public FP CalculateGravity(Frame frame, EntityRef entity, PhysicsBody* body, bool hitStunned) {
      // Hit stun replaces only the base gravity; GravityMultiplier and the modifier still apply.
      // Example: Gravity 30 with GravityMultiplier 2 and a neutral modifier gives 60.
      var gravity = (hitStunned ? HitStunGravity : Gravity) * GravityMultiplier * Modifier(frame, entity).GravityMultiplier;
      // Only an entity with an active jump gets this extra factor. Continuing the example, a jump
      // multiplier of 0.5 brings 60 down to 30.
      if (EntityUtils.TryGetJump(frame, entity, out var jump)) gravity *= jump->GetGravityMultiplier(frame);
      return gravity;
    }
    public FP CalculateFallSpeed(Frame frame, EntityRef entity, PhysicsBody* body, bool hitStunned) {
      // Unlike the other Calculate methods, this takes no modifier into account; the result is the
      // raw field.
      return hitStunned ? HitStunFallSpeed : FallSpeed;
    }
    /// <summary>
    /// Folds every field, CrowdPushEnabled included, in name order rather than offset order. Moving
    /// a line changes the resulting values.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1009;
        hash = hash * 31 + AirAcceleration.GetHashCode();
        hash = hash * 31 + AirExtraFrictionFactor.GetHashCode();
        hash = hash * 31 + AirExtraFrictionThresholdMax.GetHashCode();
        hash = hash * 31 + AirExtraFrictionThresholdMin.GetHashCode();
        hash = hash * 31 + AirFriction.GetHashCode();
        hash = hash * 31 + AirSpeed.GetHashCode();
        hash = hash * 31 + CrowdPushEnabled.GetHashCode();
        hash = hash * 31 + CrowdPushMaxForce.GetHashCode();
        hash = hash * 31 + CrowdPushMinForce.GetHashCode();
        hash = hash * 31 + CrowdPushRadius.GetHashCode();
        hash = hash * 31 + FallSpeed.GetHashCode();
        hash = hash * 31 + FloorRotationInfluence.GetHashCode();
        hash = hash * 31 + FloorRotationSpeed.GetHashCode();
        hash = hash * 31 + Gravity.GetHashCode();
        hash = hash * 31 + GravityMultiplier.GetHashCode();
        hash = hash * 31 + GroundAcceleration.GetHashCode();
        hash = hash * 31 + GroundExtraFrictionFactor.GetHashCode();
        hash = hash * 31 + GroundExtraFrictionThresholdMax.GetHashCode();
        hash = hash * 31 + GroundExtraFrictionThresholdMin.GetHashCode();
        hash = hash * 31 + GroundFriction.GetHashCode();
        hash = hash * 31 + GroundFrictionStep.GetHashCode();
        hash = hash * 31 + HitStunAirFriction.GetHashCode();
        hash = hash * 31 + HitStunFallSpeed.GetHashCode();
        hash = hash * 31 + HitStunGravity.GetHashCode();
        hash = hash * 31 + HitStunGroundFriction.GetHashCode();
        hash = hash * 31 + KnockbackDecay.GetHashCode();
        hash = hash * 31 + RunSpeed.GetHashCode();
        hash = hash * 31 + TargetGroundFriction.GetHashCode();
        hash = hash * 31 + WalkFastSpeed.GetHashCode();
        hash = hash * 31 + WalkSlowSpeed.GetHashCode();
        return hash;
      }
    }
  }

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct RuntimeStatusEffect {
    /// <summary>
    /// Type ends at byte 12, and bytes 12 to 15 are left empty so that OriginEntity starts at 16.
    /// </summary>
    public const Int32 SIZE = 40;
    [FieldOffset(0)]
    public Int32 NameId;
    [FieldOffset(4)]
    public Int32 OriginId;
    [FieldOffset(8)]
    public Int32 Type;
    [FieldOffset(16)]
    public EntityRef OriginEntity;
    [FieldOffset(24)]
    public AssetRefStatusEffectBase StatusEffectData;
    [FieldOffset(32)]
    public FP RemainingFrames;
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1013;
        hash = hash * 31 + NameId.GetHashCode();
        hash = hash * 31 + OriginEntity.GetHashCode();
        hash = hash * 31 + OriginId.GetHashCode();
        hash = hash * 31 + RemainingFrames.GetHashCode();
        hash = hash * 31 + StatusEffectData.GetHashCode();
        hash = hash * 31 + Type.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Writes the fields in offset order. The asset reference is written as its raw Id.Value, and
    /// the entity and FP fields go through their own Serialize helpers.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (RuntimeStatusEffect*)ptr;
      serializer.Stream.Serialize(&p->NameId);
      serializer.Stream.Serialize(&p->OriginId);
      serializer.Stream.Serialize(&p->Type);
      EntityRef.Serialize(&p->OriginEntity, serializer);
      serializer.Stream.Serialize(&p->StatusEffectData.Id.Value);
      FP.Serialize(&p->RemainingFrames, serializer);
    }
  }

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct RuntimeGameSpeedModifier {
    /// <summary>
    /// Each QBoolean takes a 4-byte slot, at 4 and 8, and Multiplier starts at 16, after an unused
    /// gap.
    /// </summary>
    public const Int32 SIZE = 24;
    [FieldOffset(0)]
    public Int32 ID;
    [FieldOffset(4)]
    public QBoolean AlterEngine;
    [FieldOffset(8)]
    public QBoolean AlterSimulation;
    [FieldOffset(16)]
    public FP Multiplier;
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1019;
        hash = hash * 31 + AlterEngine.GetHashCode();
        hash = hash * 31 + AlterSimulation.GetHashCode();
        hash = hash * 31 + ID.GetHashCode();
        hash = hash * 31 + Multiplier.GetHashCode();
        return hash;
      }
    }
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (RuntimeGameSpeedModifier*)ptr;
      serializer.Stream.Serialize(&p->ID);
      // Booleans go through QBoolean.Serialize rather than the raw stream call used for ID.
      QBoolean.Serialize(&p->AlterEngine, serializer);
      QBoolean.Serialize(&p->AlterSimulation, serializer);
      FP.Serialize(&p->Multiplier, serializer);
    }
  }

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct RuntimeMechanicTutorialGoal {
    /// <summary>
    /// Two 4-byte ints with no gap, so 8 bytes.
    /// </summary>
    public const Int32 SIZE = 8;
    [FieldOffset(0)]
    public Int32 ID;
    [FieldOffset(4)]
    public Int32 RequiredNotificationsToComplete;
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1021;
        hash = hash * 31 + ID.GetHashCode();
        hash = hash * 31 + RequiredNotificationsToComplete.GetHashCode();
        return hash;
      }
    }
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (RuntimeMechanicTutorialGoal*)ptr;
      serializer.Stream.Serialize(&p->ID);
      serializer.Stream.Serialize(&p->RequiredNotificationsToComplete);
    }
  }

  /// <summary>
  /// One side of the environment collision box: an offset and how it is applied.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct RuntimeECBOffset {
    /// <summary>
    /// Operation takes offset 0 and Value starts at 8.
    /// </summary>
    public const Int32 SIZE = 16;
    [FieldOffset(0)]
    public ECBOffsetOperation Operation;
    [FieldOffset(8)]
    public FP Value;
    /// <summary>
    /// The parameters come in the opposite order to the layout: value first, then operation.
    /// </summary>
    public RuntimeECBOffset(FP value, ECBOffsetOperation operation) {
      Operation = operation;
      Value = value;
    }
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1031;
        // The enum is folded in as its int value instead of through GetHashCode; the later structs
        // that hash an enum do the same.
        hash = hash * 31 + (Int32)Operation;
        hash = hash * 31 + Value.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// Base values of a status-effect attribute; a zero multiplier counts as 1 and a nonzero fixed
  /// value replaces the result (CombatUtils).
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct StatusEffectAttribute {
    /// <summary>
    /// Three FP fields in name order at 0, 8 and 16.
    /// </summary>
    public const Int32 SIZE = 24;
    [FieldOffset(0)]
    public FP AddBaseValue;
    [FieldOffset(8)]
    public FP FixedValue;
    [FieldOffset(16)]
    public FP MultiplierBaseValue;
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1033;
        hash = hash * 31 + AddBaseValue.GetHashCode();
        hash = hash * 31 + FixedValue.GetHashCode();
        hash = hash * 31 + MultiplierBaseValue.GetHashCode();
        return hash;
      }
    }
  }

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct StatusEffectAttributeModifier {
    /// <summary>
    /// OriginId and Operation share the first 8 bytes, and Value follows at 8.
    /// </summary>
    public const Int32 SIZE = 16;
    [FieldOffset(0)]
    public Int32 OriginId;
    [FieldOffset(4)]
    public StatusEffectModifierOperation Operation;
    [FieldOffset(8)]
    public FP Value;
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1039;
        hash = hash * 31 + (Int32)Operation;
        hash = hash * 31 + OriginId.GetHashCode();
        hash = hash * 31 + Value.GetHashCode();
        return hash;
      }
    }
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (StatusEffectAttributeModifier*)ptr;
      serializer.Stream.Serialize(&p->OriginId);
      // The int-backed enum is written through an Int32 pointer cast, so it is stored as its
      // 32-bit value.
      serializer.Stream.Serialize((Int32*)&p->Operation);
      FP.Serialize(&p->Value, serializer);
    }
  }

  [StructLayout(LayoutKind.Explicit)]
  public struct PhysicsModifierInfo {
    /// <summary>
    /// A default instance has all four multipliers at 0, which would zero acceleration, friction
    /// and gravity. RuntimePhysics.Modifier builds the neutral instance with 1s instead.
    /// </summary>
    public const Int32 SIZE = 32;
    [FieldOffset(0)]
    public FP AccelerationMultiplier;
    [FieldOffset(8)]
    public FP DecelerationMultiplier;
    [FieldOffset(16)]
    public FP GravityMultiplier;
    [FieldOffset(24)]
    public FP VelocityMultiplier;
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1049;
        hash = hash * 31 + AccelerationMultiplier.GetHashCode();
        hash = hash * 31 + DecelerationMultiplier.GetHashCode();
        hash = hash * 31 + GravityMultiplier.GetHashCode();
        hash = hash * 31 + VelocityMultiplier.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// The state a velocity modifier sends entities of one type to.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct TargetStatePerEntity {
    /// <summary>
    /// EntityType fills the first 4 bytes, and the fixed-size string starts at 4.
    /// </summary>
    public const Int32 SIZE = 68;
    [FieldOffset(0)]
    public GameEntityType EntityType;
    [FieldOffset(4)]
    public QString64 TargetState;
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1061;
        hash = hash * 31 + (Int32)EntityType;
        hash = hash * 31 + TargetState.GetHashCode();
        return hash;
      }
    }
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (TargetStatePerEntity*)ptr;
      // The enum is written as a raw Int32, and the string uses QString64's own Serialize.
      serializer.Stream.Serialize((Int32*)&p->EntityType);
      QString64.Serialize(&p->TargetState, serializer);
    }
  }

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct SlotAttachmentData {
    /// <summary>
    /// Three 4-byte fields; Slot is an int-backed enum at 8.
    /// </summary>
    public const Int32 SIZE = 12;
    [FieldOffset(0)]
    public Int32 PropIDHash;
    [FieldOffset(4)]
    public Int32 RigIDHash;
    [FieldOffset(8)]
    public TargetSlot Slot;
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1063;
        hash = hash * 31 + PropIDHash.GetHashCode();
        hash = hash * 31 + RigIDHash.GetHashCode();
        hash = hash * 31 + (Int32)Slot;
        return hash;
      }
    }
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (SlotAttachmentData*)ptr;
      serializer.Stream.Serialize(&p->PropIDHash);
      serializer.Stream.Serialize(&p->RigIDHash);
      serializer.Stream.Serialize((Int32*)&p->Slot);
    }
  }

  /// <summary>
  /// A stage entity known to the layout manager under its id.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct StageEntity {
    /// <summary>
    /// The fixed-size Id string starts right after the 8-byte EntityRef.
    /// </summary>
    public const Int32 SIZE = 136;
    [FieldOffset(0)]
    public EntityRef Entity;
    [FieldOffset(8)]
    public QString128 Id;
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1087;
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + Id.GetHashCode();
        return hash;
      }
    }
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (StageEntity*)ptr;
      EntityRef.Serialize(&p->Entity, serializer);
      QString128.Serialize(&p->Id, serializer);
    }
  }

  /// <summary>
  /// A sound event waiting Delay frames before it is raised.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct SFXToExecute {
    /// <summary>
    /// Delay is an FP, so it can hold a fraction of a frame; the event id is a fixed-size string at
    /// 8.
    /// </summary>
    public const Int32 SIZE = 264;
    [FieldOffset(0)]
    public FP Delay;
    [FieldOffset(8)]
    public QString256 EventID;
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1091;
        hash = hash * 31 + Delay.GetHashCode();
        hash = hash * 31 + EventID.GetHashCode();
        return hash;
      }
    }
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (SFXToExecute*)ptr;
      FP.Serialize(&p->Delay, serializer);
      QString256.Serialize(&p->EventID, serializer);
    }
  }

  /// <summary>
  /// A state behaviour queued to run when the state reaches Frame.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct ScheduledBehaviour {
    /// <summary>
    /// Frame takes bytes 0 to 3, bytes 4 to 7 are unused, and the guid starts at 8.
    /// </summary>
    public const Int32 SIZE = 16;
    [FieldOffset(0)]
    public Int32 Frame;
    [FieldOffset(8)]
    public AssetGuid Behaviour;
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1097;
        hash = hash * 31 + Behaviour.GetHashCode();
        hash = hash * 31 + Frame.GetHashCode();
        return hash;
      }
    }
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (ScheduledBehaviour*)ptr;
      serializer.Stream.Serialize(&p->Frame);
      // The guid is written as its raw Value.
      serializer.Stream.Serialize(&p->Behaviour.Value);
    }
  }

  /// <summary>
  /// One key of a stage element's path: position and rotation in degrees.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public struct TransformKeyFrame {
    /// <summary>
    /// Position fills the first 16 bytes and Rotation follows at 16; this struct has no Serialize
    /// method.
    /// </summary>
    public const Int32 SIZE = 24;
    [FieldOffset(0)]
    public FPVector2 Position;
    [FieldOffset(16)]
    public FP Rotation;
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 1103;
        hash = hash * 31 + Position.GetHashCode();
        hash = hash * 31 + Rotation.GetHashCode();
        return hash;
      }
    }
  }
}
