/*
 * Holds editor data for the GameEntity component and turns it into the runtime struct. AddToEntity
 * builds a new component, fills it through Materialize and sets it on the entity. Materialize
 * copies plain values, resolves the MapEntityId fields through FindMapEntity, converts the Euler
 * angles to a quaternion and allocates frame lists for the two arrays. Only GameEntityData and
 * FacingDirection are shown in the inspector.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(GameEntity))]
  [Serializable]
  public unsafe sealed class GameEntity_Prototype : ComponentPrototype<GameEntity>
{
    [Inspector.HideInInspector]
    public GameEntityType_Prototype EntityType;
    [Inspector.HideInInspector]
    public int ID;
    [Inspector.HideInInspector]
    public MapEntityId Entity;
    public AssetRefGameEntityData GameEntityData;
    [Inspector.HideInInspector]
    [Inspector.DynamicCollection]
    public ObjectVisibilityData_Prototype[] ObjectsVisibility = new ObjectVisibilityData_Prototype[0];
    [Inspector.HideInInspector]
    public MapEntityId Owner;
    [Inspector.HideInInspector]
    public MapEntityId OriginalOwner;
    [Inspector.HideInInspector]
    public MapEntityId LastSpawned;
    [Inspector.HideInInspector]
    public QBoolean Visible;
    [Inspector.HideInInspector]
    public int CostumeIndex;
    public Int32 FacingDirection;
    [Inspector.HideInInspector]
    public FP SmoothRotationStart;
    [Inspector.HideInInspector]
    public FP Rotation;
    [Inspector.HideInInspector]
    public FP RootRotation;
    [Inspector.HideInInspector]
    public FP Scale;
    [Inspector.HideInInspector]
    [Inspector.DynamicCollection]
    public SlotAttachmentData_Prototype[] SlotAttachments = new SlotAttachmentData_Prototype[0];
    [Inspector.HideInInspector]
    public FPVector2 RotationPivot;
    [Inspector.HideInInspector]
    public QBoolean UseTransform3D;
    [Inspector.HideInInspector]
    public FPVector3 Position3D;
    [Inspector.HideInInspector]
    [Inspector.Degrees]
    public FPVector3 Rotation3D;
    [Inspector.HideInInspector]
    public int ActiveEntityTint;
    [Inspector.HideInInspector]
    public int ActiveGameplayTint;
    [Inspector.HideInInspector]
    public int ActiveStatusTint;
    [Inspector.HideInInspector]
    public int ActiveOverallTint;
    /// <summary>
    /// Set is always called; the return value is true only when it reports ComponentAdded.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var instance = new GameEntity();
      Materialize((Frame)f, ref instance, in context);
      return f.Set(entity, instance) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref GameEntity result, in PrototypeMaterializationContext context) {
      result.ActiveEntityTint = this.ActiveEntityTint;
      result.ActiveGameplayTint = this.ActiveGameplayTint;
      result.ActiveOverallTint = this.ActiveOverallTint;
      result.ActiveStatusTint = this.ActiveStatusTint;
      result.CostumeIndex = this.CostumeIndex;
      // FindMapEntity writes the EntityRef that the context maps to this id straight into
      // result.Entity; LastSpawned, OriginalOwner and Owner are resolved the same way.
      PrototypeValidator.FindMapEntity(Entity, context, out result.Entity);
      result.EntityType = (GameEntityType)this.EntityType;
      result.FacingDirection = this.FacingDirection;
      result.GameEntityData = this.GameEntityData;
      result.ID = this.ID;
      PrototypeValidator.FindMapEntity(LastSpawned, context, out result.LastSpawned);
      // With zero entries the list handle stays default and nothing is allocated on the frame.
      if ((ObjectsVisibility.Length == 0)) {
        result.ObjectsVisibility = default;
      } else {
        // Otherwise a frame list is allocated with the array length; each entry is materialized
        // into a default item and appended, so list order matches array order.
        var list = frame.AllocateList<ObjectVisibilityData>(result.ObjectsVisibility, ObjectsVisibility.Length);
        for (int i = 0; i < ObjectsVisibility.Length; i++) {
          ObjectVisibilityData item = default;
          ObjectsVisibility[i].Materialize(frame, ref item, in context);
          list.Add(item);
        }
        result.ObjectsVisibility = list;
      }
      PrototypeValidator.FindMapEntity(OriginalOwner, context, out result.OriginalOwner);
      PrototypeValidator.FindMapEntity(Owner, context, out result.Owner);
      result.Position3D = this.Position3D;
      result.RootRotation = this.RootRotation;
      result.Rotation = this.Rotation;
      // Rotation3D is authored as Euler angles marked as degrees and stored at runtime as the
      // quaternion FPQuaternion.Euler builds from them.
      result.Rotation3D = FPQuaternion.Euler(this.Rotation3D);
      result.RotationPivot = this.RotationPivot;
      result.Scale = this.Scale;
      if ((SlotAttachments.Length == 0)) {
        result.SlotAttachments = default;
      } else {
        var list = frame.AllocateList<SlotAttachmentData>(result.SlotAttachments, SlotAttachments.Length);
        for (int i = 0; i < SlotAttachments.Length; i++) {
          SlotAttachmentData item = default;
          SlotAttachments[i].Materialize(frame, ref item, in context);
          list.Add(item);
        }
        result.SlotAttachments = list;
      }
      result.SmoothRotationStart = this.SmoothRotationStart;
      result.UseTransform3D = this.UseTransform3D;
      result.Visible = this.Visible;
    }
    /// <summary>
    /// The cast selects the visitor's overload for this prototype type; a visitor that is not a
    /// ComponentPrototypeVisitor makes the cast throw InvalidCastException.
    /// </summary>
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
#pragma warning restore 1591
