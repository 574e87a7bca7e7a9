/*
 * Runs one jump at a time for an entity. StartJump picks one of four profiles (ground, short
 * ground, air, wall) from a JumpSettingsData asset. UpdateJump advances that profile's impulse on
 * each call, and StopJump ends it. Between calls, JumpImpulseFrames, JumpImpulseVelocity and
 * ReferenceLeftStick carry the impulse state, and the impulse's Update receives them by ref. When
 * the profile's Update reports completion, StopJump runs and can hand the last impulse velocity to
 * the physics body. If the asset cannot be found, no impulse is applied and gravity falls back to
 * a multiplier of 1.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.FramePrinter;

namespace Quantum {
  /// <summary>
  /// Fields sit at explicit byte offsets, so declaration order is not memory order; GetHashCode
  /// mixes the fields in name order instead, and a new field is left out of the hash unless it is
  /// added there.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct Jump : Quantum.IComponent {
    [FieldOffset(4)]
    [HideInInspector()]
    public JumpType ActiveJump;
    [FieldOffset(8)]
    [HideInInspector()]
    public QBoolean DoShortJump;
    /// <summary>
    /// This is the entity that StartJump and UpdateJump pass to the velocity-multiplier and
    /// stick-influence calculations.
    /// </summary>
    [FieldOffset(32)]
    public EntityRef Entity;
    [FieldOffset(0)]
    [HideInInspector()]
    public Int32 JumpAnticipationFrames;
    [FieldOffset(24)]
    public AssetRefJumpSettingsData JumpData;
    [FieldOffset(40)]
    [HideInInspector()]
    public FP JumpImpulseFrames;
    [FieldOffset(48)]
    [HideInInspector()]
    public FPVector2 JumpImpulseVelocity;
    [FieldOffset(12)]
    [HideInInspector()]
    public QBoolean OnWallSlide;
    [FieldOffset(64)]
    [HideInInspector()]
    public FPVector2 ReferenceLeftStick;
    [FieldOffset(16)]
    [HideInInspector()]
    public QBoolean TouchingBackWall;
    [FieldOffset(20)]
    [HideInInspector()]
    public QBoolean TouchingFrontWall;
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 811;
        hashCode = hashCode * 31 + (Int32) ActiveJump;
        hashCode = hashCode * 31 + DoShortJump.GetHashCode();
        hashCode = hashCode * 31 + Entity.GetHashCode();
        hashCode = hashCode * 31 + JumpAnticipationFrames.GetHashCode();
        hashCode = hashCode * 31 + JumpData.GetHashCode();
        hashCode = hashCode * 31 + JumpImpulseFrames.GetHashCode();
        hashCode = hashCode * 31 + JumpImpulseVelocity.GetHashCode();
        hashCode = hashCode * 31 + OnWallSlide.GetHashCode();
        hashCode = hashCode * 31 + ReferenceLeftStick.GetHashCode();
        hashCode = hashCode * 31 + TouchingBackWall.GetHashCode();
        hashCode = hashCode * 31 + TouchingFrontWall.GetHashCode();
        return hashCode;
      }
    }
    /// <summary>
    /// Only reloads the anticipation frame count from the asset; jump state, velocities and wall
    /// flags are untouched, and a missing asset leaves JumpAnticipationFrames as it was.
    /// </summary>
    public void Reset(Frame frame) {
      if (frame.TryFindAsset<AssetRefJumpSettingsData, JumpSettingsData>(JumpData, out var jumpSettingsData)) {
        JumpAnticipationFrames = jumpSettingsData.JumpAnticipationFrames;
      }
    }
    /// <summary>
    /// With no active jump, any unlisted JumpType value or a missing asset, the result is 1, so
    /// gravity is left unscaled.
    /// </summary>
    public FP GetGravityMultiplier(Frame frame) {
      if (frame.TryFindAsset<AssetRefJumpSettingsData, JumpSettingsData>(JumpData, out var jumpSettingsData)) {
        return ActiveJump switch {
          JumpType.Ground => jumpSettingsData.GroundJump.GravityMultiplier,
          JumpType.GroundShort => jumpSettingsData.GroundShortJump.GravityMultiplier,
          JumpType.Air => jumpSettingsData.AirJump.GravityMultiplier,
          JumpType.Wall => jumpSettingsData.WallJump.GravityMultiplier,
          _ => FP._1,
        };
      }
      return FP._1;
    }
    public void StartJump(Frame frame, CachedEntityData entityData, JumpType jumpType) {
      // Any running jump is ended first with inheritance suppressed, so the old jump's leftover
      // impulse velocity is discarded instead of being added to the body.
      StopJump(frame, entityData.PhysicsBody, true);
      // Computed once here and handed to the first UpdateJump call below.
      FP velocityMultiplier = entityData.PhysicsBody->RuntimePhysics.CalculateVelocityMultiplier(frame, Entity, entityData.PhysicsBody);
      // Both values are reset so the new impulse starts from frame zero. ReferenceLeftStick stays
      // zero when the asset is missing or jumpType has no case below, for example None.
      JumpImpulseFrames = 0;
      ReferenceLeftStick = FPVector2.Zero;
      ActiveJump = jumpType;
      if (frame.TryFindAsset<AssetRefJumpSettingsData, JumpSettingsData>(JumpData, out var jumpSettingsData)) {
        // The stick influence is sampled once, at jump start, against the current facing
        // direction, and is reused for every later update of this jump.
        switch (ActiveJump) {
        case JumpType.Ground:
          ReferenceLeftStick = jumpSettingsData.GroundJump.ImpulseData.CalculateLeftStickInfluence(frame, Entity, entityData.GameEntity->FacingDirection);
          break;
        case JumpType.GroundShort:
          ReferenceLeftStick = jumpSettingsData.GroundShortJump.ImpulseData.CalculateLeftStickInfluence(frame, Entity, entityData.GameEntity->FacingDirection);
          break;
        case JumpType.Air:
          ReferenceLeftStick = jumpSettingsData.AirJump.ImpulseData.CalculateLeftStickInfluence(frame, Entity, entityData.GameEntity->FacingDirection);
          break;
        case JumpType.Wall:
          ReferenceLeftStick = jumpSettingsData.WallJump.ImpulseData.CalculateLeftStickInfluence(frame, Entity, entityData.GameEntity->FacingDirection);
          break;
        }
      }
      // Applies the first impulse step in the same call, so a jump acts on the frame it starts;
      // with jumpType None this returns at once.
      UpdateJump(frame, entityData, velocityMultiplier);
    }
    public void UpdateJump(Frame frame, CachedEntityData entityData, FP velocityMultiplier) {
      // None means no jump is running, so this can be called every frame without a guard.
      if (ActiveJump == JumpType.None) {
        return;
      }
      if (frame.TryFindAsset<AssetRefJumpSettingsData, JumpSettingsData>(JumpData, out var jumpSettingsData)) {
        switch (ActiveJump) {
        case JumpType.Ground:
          // Update advances JumpImpulseFrames and rewrites JumpImpulseVelocity through ref; a true
          // result means the profile has finished, so the jump is stopped with velocity
          // inheritance allowed.
          if (jumpSettingsData.GroundJump.ImpulseData.Update(frame, entityData, ref JumpImpulseFrames, ReferenceLeftStick, velocityMultiplier, ref JumpImpulseVelocity)) {
            StopJump(frame, entityData.PhysicsBody);
          }
          break;
        case JumpType.GroundShort:
          if (jumpSettingsData.GroundShortJump.ImpulseData.Update(frame, entityData, ref JumpImpulseFrames, ReferenceLeftStick, velocityMultiplier, ref JumpImpulseVelocity)) {
            StopJump(frame, entityData.PhysicsBody);
          }
          break;
        case JumpType.Air:
          if (jumpSettingsData.AirJump.ImpulseData.Update(frame, entityData, ref JumpImpulseFrames, ReferenceLeftStick, velocityMultiplier, ref JumpImpulseVelocity)) {
            StopJump(frame, entityData.PhysicsBody);
          }
          break;
        case JumpType.Wall:
          if (jumpSettingsData.WallJump.ImpulseData.Update(frame, entityData, ref JumpImpulseFrames, ReferenceLeftStick, velocityMultiplier, ref JumpImpulseVelocity)) {
            StopJump(frame, entityData.PhysicsBody);
          }
          break;
        }
      }
    }
    public void StopJump(Frame frame, PhysicsBody* physicsBody, bool preventVelocityInheritance = false) {
      // When inheritance is allowed and the active profile sets InheritVelocityOnStop, the last
      // impulse velocity is added to the body as ordinary velocity, so momentum carries on after
      // the jump ends.
      if (!preventVelocityInheritance && frame.TryFindAsset<AssetRefJumpSettingsData, JumpSettingsData>(JumpData, out var jumpSettingsData)) {
        switch (ActiveJump) {
        case JumpType.Ground:
          if (jumpSettingsData.GroundJump.ImpulseData.InheritVelocityOnStop) {
            physicsBody->AddVelocity(frame, JumpImpulseVelocity);
          }
          break;
        case JumpType.GroundShort:
          if (jumpSettingsData.GroundShortJump.ImpulseData.InheritVelocityOnStop) {
            physicsBody->AddVelocity(frame, JumpImpulseVelocity);
          }
          break;
        case JumpType.Air:
          if (jumpSettingsData.AirJump.ImpulseData.InheritVelocityOnStop) {
            physicsBody->AddVelocity(frame, JumpImpulseVelocity);
          }
          break;
        case JumpType.Wall:
          if (jumpSettingsData.WallJump.ImpulseData.InheritVelocityOnStop) {
            physicsBody->AddVelocity(frame, JumpImpulseVelocity);
          }
          break;
        }
      }
      // Cleared whether or not the asset was found, so after any stop the component is idle and a
      // later UpdateJump does nothing.
      ActiveJump = JumpType.None;
      JumpImpulseVelocity = FPVector2.Zero;
    }
  }
}
