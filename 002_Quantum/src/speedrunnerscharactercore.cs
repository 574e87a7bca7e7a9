/*
 * Defines the character component as a fixed-layout struct, holding the state that the struct's
 * partial methods read and write. Two bool properties start or end short countdowns, and a hash
 * folds in every field. The FP countdown fields are ticked down by Update, so each property only
 * loads a start value or zeroes its countdown. Because the hash combines fields in a fixed order,
 * identical state always gives an identical value.
 */
using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;
namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe partial struct SpeedRunnersCharacter : Quantum.IComponent {
    /// <summary>
    /// Explicit layout pins every field to a fixed byte offset so the component has one binary
    /// shape on every peer. Int32 fields fill bytes 0-23, QBoolean flags 28-119, enums at 24 and
    /// 120, EntityRefs 128-151, FP values 152-351 and FPVector2 values from 352 upward.
    /// </summary>
    [FieldOffset(0)]
    public Int32 EquipedItemID;
    /// <summary>
    /// Written through SetValue as the sign of the value: -1, 0 or 1.
    /// </summary>
    [FieldOffset(4)]
    public Int32 FacingDirectionOnItemUse;
    /// <summary>
    /// Counts uses of the held item; reset to 0 on equip, on unequip and, for infinite items, after
    /// the last usage entry.
    /// </summary>
    [FieldOffset(8)]
    public Int32 ItemUses;
    [FieldOffset(12)]
    public Int32 Laps;
    [FieldOffset(16)]
    public Int32 LastItemUsed;
    /// <summary>
    /// Written through SetValue as a truncated int.
    /// </summary>
    [FieldOffset(20)]
    public Int32 Rank;
    /// <summary>
    /// Clamped only by AddBoost, to the settings range; SetBoost stores it as given.
    /// </summary>
    [FieldOffset(152)]
    public FP Boost;
    /// <summary>
    /// Countdowns like this hold frame counts as FP and are stepped by Update only while not
    /// complete; WasJustBoosting loads this one with 30.
    /// </summary>
    [FieldOffset(160)]
    public FP BoostCountdownFrames;
    [FieldOffset(168)]
    public FP CaterpillarWindowFrames;
    [FieldOffset(176)]
    public FP CurrentJumpFrames;
    [FieldOffset(184)]
    public FP DistanceToFinish;
    [FieldOffset(192)]
    public FP DistanceTraveled;
    /// <summary>
    /// Counts up, unlike the countdowns: Update increments it while in the blastzone and zeroes it
    /// on leaving.
    /// </summary>
    [FieldOffset(200)]
    public FP FramesInBlastzone;
    [FieldOffset(208)]
    public FP FreezeFrames;
    [FieldOffset(216)]
    public FP HookCooldownFrames;
    [FieldOffset(224)]
    public FP HookHitDistance;
    [FieldOffset(232)]
    public FP InviciDrillFrames;
    [FieldOffset(240)]
    public FP ItemPowerCharged;
    [FieldOffset(248)]
    public FP ItemPowerIncrease;
    [FieldOffset(256)]
    public FP ItemUseActiveFrames;
    [FieldOffset(264)]
    public FP ItemUseCooldownFrames;
    /// <summary>
    /// IntegrateJumping skips every frame past this one.
    /// </summary>
    [FieldOffset(272)]
    public FP JumpDuration;
    [FieldOffset(280)]
    public FP JumpPower;
    /// <summary>
    /// Grows with deltaTime while running backwards and decays at double rate;
    /// CheckIfRunningBackwards compares it against 2.
    /// </summary>
    [FieldOffset(288)]
    public FP RunningBackwardsTime;
    [FieldOffset(296)]
    public FP SlideCooldownFrames;
    [FieldOffset(304)]
    public FP SlopeSurfNotificationCooldown;
    [FieldOffset(312)]
    public FP SteppingOverLedgeFrames;
    [FieldOffset(320)]
    public FP SuperBoostCountdownFrames;
    /// <summary>
    /// Advanced by Update only while Alive is false.
    /// </summary>
    [FieldOffset(328)]
    public FP TimeSinceDeath;
    [FieldOffset(336)]
    public FP WallHangCountdownFrames;
    [FieldOffset(344)]
    public FP WallSlideCooldownFrames;
    /// <summary>
    /// Used to look up this character's other components and as the key for its events, VFX and
    /// golden hook ownership.
    /// </summary>
    [FieldOffset(128)]
    public EntityRef Entity;
    [FieldOffset(136)]
    public EntityRef LastSuperBoostEntity;
    [FieldOffset(144)]
    public EntityRef TargetCheckpoint;
    [FieldOffset(24)]
    public ItemButtonUseMode ItemUseMode;
    [FieldOffset(120)]
    public SuperBoostDirection SuperBoostDirection;
    [FieldOffset(352)]
    public FPVector2 HookHitPoint;
    [FieldOffset(368)]
    public FPVector2 JumpDirection;
    [FieldOffset(384)]
    public FPVector2 JumpVelocity;
    [FieldOffset(400)]
    public FPVector2 JumpVelocityBonus;
    [FieldOffset(416)]
    public FPVector2 LastHookPosition;
    /// <summary>
    /// Grid item aim direction; Update seeds it from the facing direction while it is zero.
    /// </summary>
    [FieldOffset(432)]
    public FPVector2 LastValidDirectionForItem;
    [FieldOffset(448)]
    public FPVector2 SteppingTargetPosition;
    /// <summary>
    /// Each QBoolean takes 4 bytes, so the 23 flags fill bytes 28 to 119 exactly.
    /// </summary>
    [FieldOffset(28)]
    public QBoolean Alive;
    [FieldOffset(32)]
    public QBoolean AutoUseItemOnFullCharge;
    [FieldOffset(36)]
    public QBoolean ClearAirJump;
    [FieldOffset(40)]
    public QBoolean EnteredCheckpointGoingBackward;
    [FieldOffset(44)]
    public QBoolean EnteredCheckpointGoingForward;
    [FieldOffset(48)]
    public QBoolean FlyModeEnabled;
    [FieldOffset(52)]
    public QBoolean HasInfiniteBoost;
    [FieldOffset(56)]
    public QBoolean HasPowerfulTackle;
    [FieldOffset(60)]
    public QBoolean HasSuperSpeed;
    [FieldOffset(64)]
    public QBoolean IgnoreSlideMinVelocity;
    [FieldOffset(68)]
    public QBoolean IsBoostActive;
    [FieldOffset(72)]
    public QBoolean IsBoostAlwaysActive;
    [FieldOffset(76)]
    public QBoolean IsInSuperBoost;
    [FieldOffset(80)]
    public QBoolean IsInWallSlide;
    [FieldOffset(84)]
    public QBoolean IsJumping;
    [FieldOffset(88)]
    public QBoolean IsRunningBackwards;
    [FieldOffset(92)]
    public QBoolean IsSliding;
    [FieldOffset(96)]
    public QBoolean IsSteppingOverLedge;
    /// <summary>
    /// Last frame's intangibility state, so Update can detect the frame it switches and change the
    /// tint only then.
    /// </summary>
    [FieldOffset(100)]
    public QBoolean LastIntangibility;
    [FieldOffset(104)]
    public QBoolean PulledByHook;
    [FieldOffset(108)]
    public QBoolean SlideLocked;
    [FieldOffset(112)]
    public QBoolean TriggeredInstantJump;
    [FieldOffset(116)]
    public QBoolean UsingSR1Physics;
    /// <summary>
    /// Reads true while BoostCountdownFrames is still running. Setting true restarts it at 30
    /// frames; setting false ends it at once.
    /// </summary>
    public bool WasJustBoosting {
      get {
        return BoostCountdownFrames.IsFrameCountDownComplete() == false;
      }
      set {
        if (value) {
          BoostCountdownFrames = 30;
        } else {
          BoostCountdownFrames = 0;
        }
      }
    }
    /// <summary>
    /// Same pattern over WallHangCountdownFrames, with a 21-frame window.
    /// </summary>
    public bool WasJustHanging {
      get {
        return WallHangCountdownFrames.IsFrameCountDownComplete() == false;
      }
      set {
        if (value) {
          WallHangCountdownFrames = 21;
        } else {
          WallHangCountdownFrames = 0;
        }
      }
    }
    /// <summary>
    /// Folds every field into a seed of 1013 with a multiplier of 31, in alphabetical field order;
    /// unchecked lets the product wrap instead of throwing. Enums add their Int32 value directly,
    /// and reordering the fields changes every result.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 1013;
        hash = hash * 31 + Alive.GetHashCode();
        hash = hash * 31 + AutoUseItemOnFullCharge.GetHashCode();
        hash = hash * 31 + Boost.GetHashCode();
        hash = hash * 31 + BoostCountdownFrames.GetHashCode();
        hash = hash * 31 + CaterpillarWindowFrames.GetHashCode();
        hash = hash * 31 + ClearAirJump.GetHashCode();
        hash = hash * 31 + CurrentJumpFrames.GetHashCode();
        hash = hash * 31 + DistanceToFinish.GetHashCode();
        hash = hash * 31 + DistanceTraveled.GetHashCode();
        hash = hash * 31 + EnteredCheckpointGoingBackward.GetHashCode();
        hash = hash * 31 + EnteredCheckpointGoingForward.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + EquipedItemID.GetHashCode();
        hash = hash * 31 + FacingDirectionOnItemUse.GetHashCode();
        hash = hash * 31 + FlyModeEnabled.GetHashCode();
        hash = hash * 31 + FramesInBlastzone.GetHashCode();
        hash = hash * 31 + FreezeFrames.GetHashCode();
        hash = hash * 31 + HasInfiniteBoost.GetHashCode();
        hash = hash * 31 + HasPowerfulTackle.GetHashCode();
        hash = hash * 31 + HasSuperSpeed.GetHashCode();
        hash = hash * 31 + HookCooldownFrames.GetHashCode();
        hash = hash * 31 + HookHitDistance.GetHashCode();
        hash = hash * 31 + HookHitPoint.GetHashCode();
        hash = hash * 31 + IgnoreSlideMinVelocity.GetHashCode();
        hash = hash * 31 + InviciDrillFrames.GetHashCode();
        hash = hash * 31 + IsBoostActive.GetHashCode();
        hash = hash * 31 + IsBoostAlwaysActive.GetHashCode();
        hash = hash * 31 + IsInSuperBoost.GetHashCode();
        hash = hash * 31 + IsInWallSlide.GetHashCode();
        hash = hash * 31 + IsJumping.GetHashCode();
        hash = hash * 31 + IsRunningBackwards.GetHashCode();
        hash = hash * 31 + IsSliding.GetHashCode();
        hash = hash * 31 + IsSteppingOverLedge.GetHashCode();
        hash = hash * 31 + ItemPowerCharged.GetHashCode();
        hash = hash * 31 + ItemPowerIncrease.GetHashCode();
        hash = hash * 31 + ItemUseActiveFrames.GetHashCode();
        hash = hash * 31 + ItemUseCooldownFrames.GetHashCode();
        hash = hash * 31 + (Int32)ItemUseMode;
        hash = hash * 31 + ItemUses.GetHashCode();
        hash = hash * 31 + JumpDirection.GetHashCode();
        hash = hash * 31 + JumpDuration.GetHashCode();
        hash = hash * 31 + JumpPower.GetHashCode();
        hash = hash * 31 + JumpVelocity.GetHashCode();
        hash = hash * 31 + JumpVelocityBonus.GetHashCode();
        hash = hash * 31 + Laps.GetHashCode();
        hash = hash * 31 + LastHookPosition.GetHashCode();
        hash = hash * 31 + LastIntangibility.GetHashCode();
        hash = hash * 31 + LastItemUsed.GetHashCode();
        hash = hash * 31 + LastSuperBoostEntity.GetHashCode();
        hash = hash * 31 + LastValidDirectionForItem.GetHashCode();
        hash = hash * 31 + PulledByHook.GetHashCode();
        hash = hash * 31 + Rank.GetHashCode();
        hash = hash * 31 + RunningBackwardsTime.GetHashCode();
        hash = hash * 31 + SlideCooldownFrames.GetHashCode();
        hash = hash * 31 + SlideLocked.GetHashCode();
        hash = hash * 31 + SlopeSurfNotificationCooldown.GetHashCode();
        hash = hash * 31 + SteppingOverLedgeFrames.GetHashCode();
        hash = hash * 31 + SteppingTargetPosition.GetHashCode();
        hash = hash * 31 + SuperBoostCountdownFrames.GetHashCode();
        hash = hash * 31 + (Int32)SuperBoostDirection;
        hash = hash * 31 + TargetCheckpoint.GetHashCode();
        hash = hash * 31 + TimeSinceDeath.GetHashCode();
        hash = hash * 31 + TriggeredInstantJump.GetHashCode();
        hash = hash * 31 + UsingSR1Physics.GetHashCode();
        hash = hash * 31 + WallHangCountdownFrames.GetHashCode();
        hash = hash * 31 + WallSlideCooldownFrames.GetHashCode();
        return hash;
      }
    }
  }
}
