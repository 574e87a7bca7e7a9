/*
 * Checks an entity entering the trigger against optional state and velocity requirements. If every
 * check passes, it clears the goal named by GoalID in the active mechanic tutorial game mode. A
 * requirement is off when its number is zero or its string hashes to 0. Any failed check returns
 * without clearing.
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
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct MechanicTutorialGoalTrigger : Quantum.IComponent {
    [FieldOffset(32)]
    public QString64 GoalID;
    [FieldOffset(8)]
    public FP RequiredHorizontalVelocity;
    [FieldOffset(96)]
    public QString64 RequiredPreviousState;
    [FieldOffset(160)]
    public QString64 RequiredState;
    [FieldOffset(16)]
    public FP RequiredTotalVelocity;
    [FieldOffset(24)]
    public FP RequiredVerticalVelocity;
    [FieldOffset(0)]
    public QBoolean UseAbsoluteHorizontal;
    [FieldOffset(4)]
    public QBoolean UseAbsoluteVertical;
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 853;
        hashCode = hashCode * 31 + GoalID.GetHashCode();
        hashCode = hashCode * 31 + RequiredHorizontalVelocity.GetHashCode();
        hashCode = hashCode * 31 + RequiredPreviousState.GetHashCode();
        hashCode = hashCode * 31 + RequiredState.GetHashCode();
        hashCode = hashCode * 31 + RequiredTotalVelocity.GetHashCode();
        hashCode = hashCode * 31 + RequiredVerticalVelocity.GetHashCode();
        hashCode = hashCode * 31 + UseAbsoluteHorizontal.GetHashCode();
        hashCode = hashCode * 31 + UseAbsoluteVertical.GetHashCode();
        return hashCode;
      }
    }
    public void OnBodyEnter(Frame frame, EntityRef otherEntity) {
      // Only game entities whose type is not Character are rejected; an entity with no GameEntity
      // component passes this check.
      if (EntityUtils.TryGetGameEntity(frame, otherEntity, out var gameEntity) && gameEntity->EntityType != GameEntityType.Character) {
        return;
      }
      // Check state & physics constraints
      bool requiresStateCheck = EntityUtils.TryGetStateMachine(frame, otherEntity, out var stateMachine);
      // State requirements apply only when the entity has a state machine; without one, both state
      // checks are skipped.
      if (requiresStateCheck) {
        // A required state whose hash is 0 counts as no requirement.
        int requiredStateHash = HashString.StringToHash((string)RequiredState, 0u);
        if (requiredStateHash != 0 && stateMachine->CurrentStateHash != requiredStateHash) {
          return;
        }
        int requiredPreviousStateHash = HashString.StringToHash((string)RequiredPreviousState, 0u);
        if (requiredPreviousStateHash != 0 && stateMachine->PreviousStateHash != requiredPreviousStateHash) {
          return;
        }
      }
      // Without a physics body the velocity stays zero. For example, a required horizontal 2 then
      // fails, while a required horizontal -2 passes, since 0 is not above -2.
      FPVector2 totalVelocity = FPVector2.Zero;
      bool requiresVelocityCheck = EntityUtils.TryGetPhysicsBody(frame, otherEntity, out var physicsBody);
      if (requiresVelocityCheck) {
        totalVelocity = physicsBody->GetTotalVelocity(frame);
      }
      // Check horizontal velocity requirement
      if (RequiredHorizontalVelocity != 0) {
        FP actualHorizontalVelocity = UseAbsoluteHorizontal
          ? FPMath.Abs(totalVelocity.X)
          : totalVelocity.X;

        // The sign of the requirement picks the direction. A positive value, or absolute mode,
        // sets a minimum: required 3 passes at X = 4 and fails at 2. A negative value outside
        // absolute mode sets a maximum: required -3 passes at X = -5 and fails at -1. In absolute
        // mode a negative requirement is always met.
        if (UseAbsoluteHorizontal || RequiredHorizontalVelocity > 0) {
          if (actualHorizontalVelocity < RequiredHorizontalVelocity) {
            return;
          }
        }
        else {
          if (actualHorizontalVelocity > RequiredHorizontalVelocity) {
            return;
          }
        }
      }

      // Check vertical velocity requirement
      if (RequiredVerticalVelocity != 0) {
        FP actualVerticalVelocity = UseAbsoluteVertical
          ? FPMath.Abs(totalVelocity.Y)
          : totalVelocity.Y;

        // Same rule as the horizontal check, applied to the Y component.
        if (UseAbsoluteVertical || RequiredVerticalVelocity > 0) {
          if (actualVerticalVelocity < RequiredVerticalVelocity) {
            return;
          }
        }
        else {
          if (actualVerticalVelocity > RequiredVerticalVelocity) {
            return;
          }
        }
      }

      // Check total velocity requirement (magnitude only, always absolute)
      if (RequiredTotalVelocity != 0) {
        // Compares the length of the whole velocity: (3, 4) has magnitude 5 and meets a
        // requirement of 5. A negative requirement is always met.
        FP totalVelocityMagnitude = totalVelocity.Magnitude;
        if (totalVelocityMagnitude < RequiredTotalVelocity) {
          return;
        }
      }
      if (frame.SimulationConfig.TryGetGameMode(frame, out var gameMode) && gameMode is MechanicTutorialGameMode mechanicTutorialGameMode) {
        // The goal is passed as the hash of GoalID; nothing happens when the current game mode is
        // not a MechanicTutorialGameMode.
        mechanicTutorialGameMode.ClearGoal(frame, HashString.StringToHash((string)GoalID, 0u));
      }
    }
  }
}
