/*
 * Lays out the per-entity grab component in frame memory. A grab links two entities: the grabber's
 * GrabbedEntity and the held entity's GrabberEntity point at each other. GrabState says which side
 * an entity is on, and RemainingFramesToEscape counts down only on the held side. The offsets keep
 * the 4-byte flags and enums first, followed by the 8-byte and larger values.
 */
using System;
using Photon.Deterministic;
using Quantum.Inspector;
using System.Runtime.InteropServices;

// DO NOT MODIFY THIS FILE. IT IS AUTO-GENERATED.

#pragma warning disable CS1591
namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe partial struct Grab : IComponent {
    /// <summary>
    /// Master switch; CanGrabEntity refuses when it is off on either side.
    /// </summary>
    [FieldOffset(20)]
    public QBoolean Active;
    [FieldOffset(24), HideInInspector]
    public QBoolean CanBeGrabbed;
    [FieldOffset(28), HideInInspector]
    public QBoolean CanEscapeGrab;
    [FieldOffset(56)]
    public EntityRef Entity;
    [FieldOffset(48)]
    public AssetRefGrabData GrabData;
    [FieldOffset(4), HideInInspector]
    public GrabDirection GrabDirection;
    [FieldOffset(104), HideInInspector]
    public FPVector3 GrabJointPosition;
    [FieldOffset(128), HideInInspector]
    public FPVector3 GrabJointRotation;
    [FieldOffset(8), HideInInspector]
    public GrabMode GrabMode;
    [FieldOffset(12), HideInInspector]
    public GrabState GrabState;
    [FieldOffset(32), HideInInspector]
    public QBoolean GrabbableOnlyByOwner;
    [FieldOffset(0), HideInInspector]
    public GrabbedAction GrabbedAction;
    [FieldOffset(64), HideInInspector]
    public EntityRef GrabbedEntity;
    [FieldOffset(72), HideInInspector]
    public EntityRef GrabberEntity;
    /// <summary>
    /// Hash of the grabber joint whose animated transform places the held entity. A value of 0
    /// makes Update use the fixed position from grab data instead.
    /// </summary>
    [FieldOffset(16), HideInInspector]
    public Int32 JointID;
    /// <summary>
    /// Fixed-point frame count the held entity must run down to escape. StartGrab sets it, and
    /// button or direction mashing reduces it.
    /// </summary>
    [FieldOffset(80), HideInInspector]
    public FP RemainingFramesToEscape;
    [FieldOffset(36), HideInInspector]
    public QBoolean StrongThrow;
    [FieldOffset(40), HideInInspector]
    public QBoolean StrongUse;
    [FieldOffset(88), HideInInspector]
    public FPVector2 ThrowDirection;
    /// <summary>
    /// Enums are folded in as their integer values; seed 761, factor 31, wrapping on overflow.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 761;
        hash = hash * 31 + Active.GetHashCode();
        hash = hash * 31 + CanBeGrabbed.GetHashCode();
        hash = hash * 31 + CanEscapeGrab.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + GrabData.GetHashCode();
        hash = hash * 31 + (Int32)GrabDirection;
        hash = hash * 31 + GrabJointPosition.GetHashCode();
        hash = hash * 31 + GrabJointRotation.GetHashCode();
        hash = hash * 31 + (Int32)GrabMode;
        hash = hash * 31 + (Int32)GrabState;
        hash = hash * 31 + GrabbableOnlyByOwner.GetHashCode();
        hash = hash * 31 + (Int32)GrabbedAction;
        hash = hash * 31 + GrabbedEntity.GetHashCode();
        hash = hash * 31 + GrabberEntity.GetHashCode();
        hash = hash * 31 + JointID.GetHashCode();
        hash = hash * 31 + RemainingFramesToEscape.GetHashCode();
        hash = hash * 31 + StrongThrow.GetHashCode();
        hash = hash * 31 + StrongUse.GetHashCode();
        hash = hash * 31 + ThrowDirection.GetHashCode();
        return hash;
      }
    }
  }
}
#pragma warning restore CS1591
