/*
 * A trigger-volume component that steers an AI runner. When a body enters, OnBodyEnter checks the
 * runner's boost, equipped item, position relative to the volume, linked switch or visibility
 * entities and difficulty roll in turn. Only when all checks pass does it issue one action or
 * direction change to the runner's SpeedRunnersNPC. The linked entities live in a frame-heap list
 * reached through a raw pointer, which OnRemoved clears when the component is removed.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;

namespace Quantum {
  using Core;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Explicit layout pins every field to a byte offset; the list pointer sits at 60 between
  /// Temporary (56) and VolumeDirection (64), so resizing or adding a field means re-checking every
  /// offset after it.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct AIVolume : IComponent {
    [FieldOffset(0)]
    [Header("Difficulty")]
    public Difficulties VolumeDifficulty;
    /// <summary>
    /// Minimum boost the entering character must hold when NeedsBoost is set; the inspector shows
    /// it only in that case.
    /// </summary>
    [FieldOffset(4)]
    [DrawIf("NeedsBoost.Value", 1, (DrawIfCompareOperator)(0), (DrawIfHideType)(3))]
    public Int32 BoostAmount;
    /// <summary>
    /// Percent threshold against a 0–100 roll for NPCs of this difficulty; zero means the roll
    /// always passes.
    /// </summary>
    [FieldOffset(8)]
    [DrawIf("VolumeDifficulty.Value", 1, (DrawIfCompareOperator)(6), (DrawIfHideType)(3))]
    public Int32 EasyChance;
    [FieldOffset(12)]
    public Int32 FrameDelay;
    /// <summary>
    /// Duration passed to StartAction, or the length of a temporary direction change.
    /// </summary>
    [FieldOffset(16)]
    [DrawIf("VolumeType.Value", 5, (DrawIfCompareOperator)(2), (DrawIfHideType)(3))]
    public Int32 Frames;
    [FieldOffset(20)]
    [DrawIf("VolumeDifficulty.Value", 4, (DrawIfCompareOperator)(6), (DrawIfHideType)(3))]
    public Int32 HardChance;
    [FieldOffset(24)]
    [DrawIf("VolumeDifficulty.Value", 2, (DrawIfCompareOperator)(6), (DrawIfHideType)(3))]
    public Int32 NormalChance;
    [FieldOffset(28)]
    [DrawIf("VolumeDifficulty.Value", 8, (DrawIfCompareOperator)(6), (DrawIfHideType)(3))]
    public Int32 UnfairChance;
    /// <summary>
    /// Value that every linked trap door switch's IsOn and visibility target's Visible must equal
    /// for the volume to fire.
    /// </summary>
    [FieldOffset(32)]
    public QBoolean ConditionalState;
    [FieldOffset(36)]
    public QBoolean Directional;
    /// <summary>
    /// When set, OnBodyEnter returns before any check.
    /// </summary>
    [FieldOffset(40)]
    [HideInInspector]
    public QBoolean Disabled;
    [FieldOffset(44)]
    public QBoolean NeedsBoost;
    [FieldOffset(48)]
    public QBoolean NeedsItem;
    [FieldOffset(52)]
    public QBoolean PreventDestroyOnStart;
    [FieldOffset(56)]
    [DrawIf("VolumeType.Value", 4, (DrawIfCompareOperator)(5), (DrawIfHideType)(3))]
    public QBoolean Temporary;
    [FieldOffset(64)]
    [DrawIf("Directional.Value", 1, (DrawIfCompareOperator)(0), (DrawIfHideType)(3))]
    public VolumeDirection VolumeDirection;
    [FieldOffset(68)]
    public VolumeMode VolumeMode;
    [FieldOffset(72)]
    public VolumeType VolumeType;
    /// <summary>
    /// The volume's own entity, read for its transform and trigger polygon in the direction check.
    /// </summary>
    [FieldOffset(80)]
    [HideInInspector]
    public EntityRef Entity;
    [FieldOffset(88)]
    [DrawIf("NeedsItem.Value", 1, (DrawIfCompareOperator)(0), (DrawIfHideType)(3))]
    public QString64 ItemID;
    /// <summary>
    /// Raw heap pointer behind ConditionalEntities; it takes part in the hash as a pointer, not by
    /// list contents.
    /// </summary>
    [FieldOffset(60)]
    [Header("Conditionals")]
    [FramePrinter.PtrQList(typeof(EntityRef))]
    private Ptr ConditionalEntitiesPtr;

    /// <summary>
    /// Wraps the stored pointer in a typed list handle; the setter keeps only the handle's pointer.
    /// </summary>
    public QListPtr<EntityRef> ConditionalEntities {
      get => new QListPtr<EntityRef>(ConditionalEntitiesPtr);
      set => ConditionalEntitiesPtr = value.Ptr;
    }

    /// <summary>
    /// Starts from seed 467 and, for each field in name order, multiplies by 31 and adds its hash;
    /// enums add their integer value and unchecked lets the sum wrap on overflow.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 467;
        hash = hash * 31 + BoostAmount.GetHashCode();
        hash = hash * 31 + ConditionalEntitiesPtr.GetHashCode();
        hash = hash * 31 + ConditionalState.GetHashCode();
        hash = hash * 31 + Directional.GetHashCode();
        hash = hash * 31 + Disabled.GetHashCode();
        hash = hash * 31 + EasyChance.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + FrameDelay.GetHashCode();
        hash = hash * 31 + Frames.GetHashCode();
        hash = hash * 31 + HardChance.GetHashCode();
        hash = hash * 31 + ItemID.GetHashCode();
        hash = hash * 31 + NeedsBoost.GetHashCode();
        hash = hash * 31 + NeedsItem.GetHashCode();
        hash = hash * 31 + NormalChance.GetHashCode();
        hash = hash * 31 + PreventDestroyOnStart.GetHashCode();
        hash = hash * 31 + Temporary.GetHashCode();
        hash = hash * 31 + UnfairChance.GetHashCode();
        hash = hash * 31 + (Int32) VolumeDifficulty;
        hash = hash * 31 + (Int32) VolumeDirection;
        hash = hash * 31 + (Int32) VolumeMode;
        hash = hash * 31 + (Int32) VolumeType;
        return hash;
      }
    }

    /// <summary>
    /// Drops the list pointer so the removed component no longer refers to the list.
    /// </summary>
    public void ClearPointers(Frame f, EntityRef entity) {
      ConditionalEntitiesPtr = default;
    }

    /// <summary>
    /// Static removal callback: it gets an untyped pointer to the component, casts it back and
    /// clears its pointers.
    /// </summary>
    public static void OnRemoved(FrameBase frame,  EntityRef entity, void* ptr) {
       var p = (AIVolume*)ptr;
       p->ClearPointers((Frame)frame, entity);
    }
    
    /// <summary>
    /// Acts only when the entering entity has both a SpeedRunnersNPC and a SpeedRunnersCharacter;
    /// any other body is ignored.
    /// </summary>
    public unsafe void OnBodyEnter(Frame frame, EntityRef other ) {
      if (Disabled) return;
      
      if (EntityUtils.TryGetSpeedRunnersNPC(frame, other, out SpeedRunnersNPC* speedRunnersNPC) 
          && EntityUtils.TryGetSpeedRunnersCharacter(frame, other, out var speedRunnersCharacter)) {
        
        // Don't enter if conditions are not met
        
        if (NeedsBoost && BoostAmount > speedRunnersCharacter->Boost) return;
        
        // The item name is hashed with seed 0 and compared against the character's equipped item
        // hash.
        if (NeedsItem && HashString.StringToHash((string)ItemID, 0) != speedRunnersCharacter->EquipedItemID) return;

        
        // Check Direction
        bool directionCheck = !Directional;
        // If either transform is missing, directionCheck keeps its starting value, so a
        // directional volume fails and a non-directional one passes.
        if (EntityUtils.TryGetTransform(frame, other, out var characterTransform) &&
            EntityUtils.TryGetTransform(frame, Entity, out var volumeTransform)) {
          
          // Special Direction
          if (Directional && EntityUtils.TryGetTriggerPolygonShape(frame, Entity, out var volumeShape)) {
            // Running right, the check passes when the volume is at or ahead of the runner with
            // Any, or at or behind with Right; e.g. volume X 10, runner X 5, Any passes. A trigger
            // polygon on the volume is required as well.
            if (speedRunnersNPC->RunningDirection == RunningDirection.Right) {
              if (volumeTransform->Position.X >= characterTransform->Position.X && VolumeDirection == VolumeDirection.Any || 
                  volumeTransform->Position.X <= characterTransform->Position.X && VolumeDirection == VolumeDirection.Right) {
                directionCheck = true;
              }
              
            } else {
              // For any direction other than Right, the same two rules apply with the X
              // comparisons mirrored.
              if (volumeTransform->Position.X <= characterTransform->Position.X && VolumeDirection == VolumeDirection.Any || 
                  volumeTransform->Position.X >= characterTransform->Position.X && VolumeDirection == VolumeDirection.Right) {
                directionCheck = true;
              }
            }
          }
        }
        
        
        
        // Check Conditionals
        var conditionalStateCheck = true;
        // Each linked entity with a switch or visibility target must match ConditionalState; the
        // first mismatch fails the check, entities with neither are skipped, and an unresolved
        // list passes.
        if (frame.TryResolveList(ConditionalEntities, out var conditionalEntities)) {
          foreach (var conditionalEntity in conditionalEntities) {
            if (EntityUtils.TryGetTrapDoorSwitch(frame, conditionalEntity, out var trapDoorSwitch) &&
                trapDoorSwitch->IsOn != ConditionalState) {
              conditionalStateCheck = false;
              break;
            }
            
            if (EntityUtils.TryGetVisibilityTarget(frame, conditionalEntity, out var visibilityTarget) &&
                visibilityTarget->Visible != ConditionalState) {
              conditionalStateCheck = false;
              break;
            }
          }
        }
        
        
        // Without a StellarNPC on the runner nothing happens, even after the earlier checks
        // passed.
        if (!EntityUtils.TryGetStellarNPC(frame, other, out var stellarNPC)) {
          return;
        }


        // Check Difficulties
        var difficulty = (Difficulties)(1 << stellarNPC->Difficulty);
        // The NPC's difficulty index becomes a single bit flag (index 2 gives 4), and the volume
        // must have that bit set.
        bool difficultyCheck = (VolumeDifficulty & difficulty) != 0;
        
        // One roll per entry is shared by whichever difficulty block applies below.
        int randomValue = MathUtils.Random(frame, 0, 100);
        bool difficultyChanceCheck = false;
        
        // Only the block for the NPC's own difficulty can set the chance check; e.g. EasyChance 30
        // with a roll of 45 fails, and if no block applies the check stays false.
        if ((VolumeDifficulty & Difficulties.Easy) != 0 && difficulty == Difficulties.Easy) {
          difficultyChanceCheck = (EasyChance > randomValue || EasyChance == 0);
        }

        if ((VolumeDifficulty & Difficulties.Normal) != 0 && difficulty == Difficulties.Normal) {
          difficultyChanceCheck = (NormalChance > randomValue || NormalChance == 0);
        }

        if ((VolumeDifficulty & Difficulties.Hard) != 0 && difficulty == Difficulties.Hard) {
          difficultyChanceCheck = (HardChance > randomValue || HardChance == 0);
        }

        if ((VolumeDifficulty & Difficulties.Unfair) != 0 && difficulty == Difficulties.Unfair) {
          difficultyChanceCheck = (UnfairChance > randomValue || UnfairChance == 0);
        }



        // Check all conditions are met 
        if (difficultyCheck && conditionalStateCheck && directionCheck && difficultyChanceCheck) {
          
          // Set Type
          switch (VolumeType) {
            // Jump needs a state machine whose data asset resolves; a missing asset returns
            // without acting.
            case VolumeType.Jump:

              if (EntityUtils.TryGetStateMachine(frame, other, out var stateMachine)) {
                if (!frame.TryFindAsset(stateMachine->StateMachineData, out StateMachineData stateMachineData)) {
                  return;
                }
                
                // Trip Jump
                if (stateMachine->CurrentStateHash == new HashString("Trip")) {
                  // While the runner is in the Trip state, the jump waits five more frames than
                  // configured.
                  var frameDelay = FrameDelay + 5;
                  speedRunnersNPC->StartAction(frame, Frames, InputFlag.Jump, VolumeMode, frameDelay);
                  
                } else {
                  speedRunnersNPC->StartAction(frame, Frames, InputFlag.Jump, VolumeMode, FrameDelay);
                }
              }
               
              break;
            // A temporary run sets the override direction for Frames frames; otherwise the
            // direction is toggled after FrameDelay.
            case VolumeType.RunLeft:
              if (Temporary) {
                speedRunnersNPC->TemporaryDirectionFrames = Frames;
                speedRunnersNPC->TemporaryDirection = RunningDirection.Left;
              } else {
                speedRunnersNPC->ToggleDirection(RunningDirection.Left, FrameDelay);
              }
              break;
            
            case VolumeType.RunRight:
              if (Temporary) {
                speedRunnersNPC->TemporaryDirectionFrames = Frames;
                speedRunnersNPC->TemporaryDirection = RunningDirection.Right;
              } else {
                speedRunnersNPC->ToggleDirection(RunningDirection.Right, FrameDelay);
              }
              break;
            
            // Stop ignores Temporary and Frames and only uses FrameDelay.
            case VolumeType.Stop:
              speedRunnersNPC->ToggleDirection(RunningDirection.Stop, FrameDelay);
              break;
            
            // Slide, grapple and boost all go through StartAction with their own input flag.
            case VolumeType.Slide:
              speedRunnersNPC->StartAction(frame, Frames, InputFlag.Slide, VolumeMode, FrameDelay);
              break;
            
            case VolumeType.Grapple:
              speedRunnersNPC->StartAction(frame, Frames, InputFlag.GrappleHook, VolumeMode, FrameDelay);
              break;
            
            case VolumeType.Boost:
              speedRunnersNPC->StartAction(frame, Frames, InputFlag.Boost, VolumeMode, FrameDelay);
              break;
          }
        }
      }
    }
  }
}
