/*
 * Holds editor-side Grab settings and materializes them into the runtime Grab component. Only
 * Entity, Active and GrabData are shown in the inspector. Materialize copies flags, counters and
 * vectors, converts the four enum prototypes with explicit casts and resolves Entity,
 * GrabbedEntity and GrabberEntity through the context; AddToEntity wraps this and sets the result
 * on an entity.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(Grab))]
  [Serializable]
  public unsafe sealed class Grab_Prototype : ComponentPrototype<Grab>
{
    public MapEntityId Entity;
    public QBoolean Active;
    public AssetRefGrabData GrabData;
    [Inspector.HideInInspector]
    public GrabbedAction_Prototype GrabbedAction;
    [Inspector.HideInInspector]
    public GrabMode_Prototype GrabMode;
    [Inspector.HideInInspector]
    public GrabDirection_Prototype GrabDirection;
    [Inspector.HideInInspector]
    public QBoolean CanBeGrabbed;
    [Inspector.HideInInspector]
    public QBoolean GrabbableOnlyByOwner;
    [Inspector.HideInInspector]
    public GrabState_Prototype GrabState;
    [Inspector.HideInInspector]
    public QBoolean CanEscapeGrab;
    [Inspector.HideInInspector]
    public FP RemainingFramesToEscape;
    [Inspector.HideInInspector]
    public MapEntityId GrabbedEntity;
    [Inspector.HideInInspector]
    public MapEntityId GrabberEntity;
    [Inspector.HideInInspector]
    public Int32 JointID;
    [Inspector.HideInInspector]
    public FPVector3 GrabJointPosition;
    [Inspector.HideInInspector]
    public FPVector3 GrabJointRotation;
    [Inspector.HideInInspector]
    public FPVector2 ThrowDirection;
    [Inspector.HideInInspector]
    public QBoolean StrongThrow;
    [Inspector.HideInInspector]
    public QBoolean StrongUse;
    /// <summary>
    /// Set is always called; the return value only reports whether the outcome was ComponentAdded.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var instance = new Grab();
      Materialize((Frame)f, ref instance, in context);
      return f.Set(entity, instance) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Grab result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      result.CanBeGrabbed = this.CanBeGrabbed;
      result.CanEscapeGrab = this.CanEscapeGrab;
      PrototypeValidator.FindMapEntity(Entity, context, out result.Entity);
      result.GrabData = this.GrabData;
      // GrabDirection, GrabMode, GrabState and GrabbedAction each become their runtime type
      // through an explicit conversion.
      result.GrabDirection = (GrabDirection)this.GrabDirection;
      result.GrabJointPosition = this.GrabJointPosition;
      result.GrabJointRotation = this.GrabJointRotation;
      result.GrabMode = (GrabMode)this.GrabMode;
      result.GrabState = (GrabState)this.GrabState;
      result.GrabbableOnlyByOwner = this.GrabbableOnlyByOwner;
      result.GrabbedAction = (GrabbedAction)this.GrabbedAction;
      // GrabbedEntity and GrabberEntity are resolved separately, like Entity above, each writing
      // straight into its runtime field.
      PrototypeValidator.FindMapEntity(GrabbedEntity, context, out result.GrabbedEntity);
      PrototypeValidator.FindMapEntity(GrabberEntity, context, out result.GrabberEntity);
      result.JointID = this.JointID;
      result.RemainingFramesToEscape = this.RemainingFramesToEscape;
      result.StrongThrow = this.StrongThrow;
      result.StrongUse = this.StrongUse;
      result.ThrowDirection = this.ThrowDirection;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
#pragma warning restore 1591
