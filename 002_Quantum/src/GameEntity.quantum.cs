/*
 * Stores the per-entity presentation and placement state (type, name hash, tints, facing, 2D
 * rotation and scale, an optional 3D pose, owner links, visibility) in a fixed 192-byte explicit
 * layout. It also holds two frame-heap lists, which are reached only through pointer fields.
 * Initialize sets the defaults. Enable and Disable switch visibility and the Active flags of
 * whichever sibling components the entity has. GetValue and SetValue expose selected fields as FP
 * values keyed by GameEntityVariable. ConvertToRelativePoint and LocalToWorldPoint map local
 * points through facing, rotation and scale.
 */
using System.Runtime.InteropServices;

namespace Quantum {
  using Quantum.Inspector;
  using Photon.Deterministic;
  using System;

  [StructLayout(LayoutKind.Explicit)]
  public struct GameEntity : Quantum.IComponent {
    /// <summary>
    /// The last field, Rotation3D, sits at offset 160 and is four 8-byte FP values, so the layout
    /// ends at 192; any new or moved field must keep offsets disjoint and update SIZE.
    /// </summary>
    public const Int32 SIZE = 192;
    public const Int32 ALIGNMENT = 8;
    /// <summary>
    /// Offsets follow storage order, not declaration order; offset 0 holds EntityType.
    /// </summary>
    [FieldOffset(4)]
    [HideInInspector()]
    public Int32 ActiveEntityTint;
    [FieldOffset(8)]
    [HideInInspector()]
    public Int32 ActiveGameplayTint;
    [FieldOffset(12)]
    [HideInInspector()]
    public Int32 ActiveOverallTint;
    [FieldOffset(16)]
    [HideInInspector()]
    public Int32 ActiveStatusTint;
    [FieldOffset(20)]
    [HideInInspector()]
    public Int32 CostumeIndex;
    [FieldOffset(56)]
    [HideInInspector()]
    public EntityRef Entity;
    [FieldOffset(0)]
    [HideInInspector()]
    public GameEntityType EntityType;
    [FieldOffset(24)]
    public Int32 FacingDirection;
    [FieldOffset(48)]
    public AssetRefGameEntityData GameEntityData;
    [FieldOffset(28)]
    [HideInInspector()]
    public Int32 ID;
    [FieldOffset(64)]
    [HideInInspector()]
    public EntityRef LastSpawned;
    /// <summary>
    /// Raw pointer to a list on the frame heap, read and written only through the ObjectsVisibility
    /// property; the FramePrinter attribute names its element type for printing.
    /// </summary>
    [FieldOffset(40)]
    [FramePrinter.PtrQListAttribute(typeof(ObjectVisibilityData))]
    [HideInInspector()]
    private Ptr ObjectsVisibilityPtr;
    [FieldOffset(72)]
    [HideInInspector()]
    public EntityRef OriginalOwner;
    [FieldOffset(80)]
    [HideInInspector()]
    public EntityRef Owner;
    [FieldOffset(136)]
    [HideInInspector()]
    public FPVector3 Position3D;
    [FieldOffset(88)]
    [HideInInspector()]
    public FP RootRotation;
    [FieldOffset(96)]
    [HideInInspector()]
    public FP Rotation;
    [FieldOffset(160)]
    [HideInInspector()]
    public FPQuaternion Rotation3D;
    [FieldOffset(120)]
    [HideInInspector()]
    public FPVector2 RotationPivot;
    [FieldOffset(104)]
    [HideInInspector()]
    public FP Scale;
    [FieldOffset(44)]
    [FramePrinter.PtrQListAttribute(typeof(SlotAttachmentData))]
    [HideInInspector()]
    private Ptr SlotAttachmentsPtr;
    [FieldOffset(112)]
    [HideInInspector()]
    public FP SmoothRotationStart;
    [FieldOffset(32)]
    [HideInInspector()]
    public QBoolean UseTransform3D;
    [FieldOffset(36)]
    [HideInInspector()]
    public QBoolean Visible;
    /// <summary>
    /// Each get wraps the stored pointer in a new QListPtr, and set stores only the pointer, so no
    /// list is allocated, copied or released here.
    /// </summary>
    public Quantum.Collections.QListPtr<ObjectVisibilityData> ObjectsVisibility {
      get {
        return new Quantum.Collections.QListPtr<ObjectVisibilityData>(ObjectsVisibilityPtr);
      }
      set {
        ObjectsVisibilityPtr = value.Ptr;
      }
    }
    public Quantum.Collections.QListPtr<SlotAttachmentData> SlotAttachments {
      get {
        return new Quantum.Collections.QListPtr<SlotAttachmentData>(SlotAttachmentsPtr);
      }
      set {
        SlotAttachmentsPtr = value.Ptr;
      }
    }
    /// <summary>
    /// Seed 739, then each field is folded in as hash * 31 + value; unchecked lets overflow wrap.
    /// The two list pointers are hashed by address, not by their contents.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 739;
        hash = hash * 31 + ActiveEntityTint.GetHashCode();
        hash = hash * 31 + ActiveGameplayTint.GetHashCode();
        hash = hash * 31 + ActiveOverallTint.GetHashCode();
        hash = hash * 31 + ActiveStatusTint.GetHashCode();
        hash = hash * 31 + CostumeIndex.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + (Int32) EntityType;
        hash = hash * 31 + FacingDirection.GetHashCode();
        hash = hash * 31 + GameEntityData.GetHashCode();
        hash = hash * 31 + ID.GetHashCode();
        hash = hash * 31 + LastSpawned.GetHashCode();
        hash = hash * 31 + ObjectsVisibilityPtr.GetHashCode();
        hash = hash * 31 + OriginalOwner.GetHashCode();
        hash = hash * 31 + Owner.GetHashCode();
        hash = hash * 31 + Position3D.GetHashCode();
        hash = hash * 31 + RootRotation.GetHashCode();
        hash = hash * 31 + Rotation.GetHashCode();
        hash = hash * 31 + Rotation3D.GetHashCode();
        hash = hash * 31 + RotationPivot.GetHashCode();
        hash = hash * 31 + Scale.GetHashCode();
        hash = hash * 31 + SlotAttachmentsPtr.GetHashCode();
        hash = hash * 31 + SmoothRotationStart.GetHashCode();
        hash = hash * 31 + UseTransform3D.GetHashCode();
        hash = hash * 31 + Visible.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Only resets both stored pointers to default; the lists they pointed to are not touched here.
    /// </summary>
    public void ClearPointers(Frame f, EntityRef entity) {
      ObjectsVisibilityPtr = default;
      SlotAttachmentsPtr = default;
    }
    /// <summary>
    /// Removal callback that gets the component's raw memory; it casts it back to GameEntity and
    /// clears the pointers so the removed component keeps no list references.
    /// </summary>
    public unsafe static void OnRemoved(Quantum.Core.FrameBase frame, EntityRef entity, void* ptr) {
      var p = (GameEntity*)ptr;
      p->ClearPointers((Frame)frame, entity);
    }
    /// <summary>
    /// ID becomes the name's hash. The entity starts visible, with facing 1, zero rotations and
    /// scale 1, and takes RotationPivot from the data asset. CostumeIndex, the owner links, the
    /// tints and the 3D pose keep their previous values.
    /// </summary>
    public void Initialize(GameEntityData gameEntityData, EntityRef entity, GameEntityType entityType, HashString entityName) {
      EntityType = entityType;
      ID = entityName.Hash;
      Entity = entity;
      Visible = true;
      FacingDirection = 1;
      Rotation = 0;
      RootRotation = 0;
      Scale = 1;
      RotationPivot = gameEntityData.RotationPivot;
    }
    public void Enable(Frame frame) {
      UpdateActiveState(frame, true);
    }
    public void Disable(Frame frame) {
      UpdateActiveState(frame, false);
    }
    /// <summary>
    /// Counts the shake down only while it is still running, so a finished countdown is left as is.
    /// </summary>
    public unsafe void Update(Frame frame) {
      if (EntityUtils.TryGetVisualShake(frame, Entity, out var visualShake) && !FrameCountUtils.IsFrameCountDownComplete(visualShake->ShakeFrames)) {
        visualShake->ShakeFrames = FrameCountUtils.UpdateFrameCountdown(frame, visualShake->ShakeFrames);
      }
    }
    /// <summary>
    /// Visibility is updated first, which raises the visibility event. Each optional component is
    /// then switched only if the entity has it. The character is switched through its own enable
    /// and disable calls, and the camera target also gets its Visible flag.
    /// </summary>
    private unsafe void UpdateActiveState(Frame frame, bool active) {
      UpdateVisibility(frame, active);
      if (EntityUtils.TryGetStellarCharacter(frame, Entity, out var character)) {
        if (active) {
          character->EnableCharacter(frame, CharacterActivationType.FullActivation);
        } else {
          character->DisableCharacter(frame);
        }
      }
      if (EntityUtils.TryGetStateMachine(frame, Entity, out var stateMachine)) {
        stateMachine->Active = active;
      }
      if (EntityUtils.TryGetPhysicsBody(frame, Entity, out var physicsBody)) {
        physicsBody->Active = active;
      }
      if (EntityUtils.TryGetKinematicBody(frame, Entity, out var kinematicBody)) {
        kinematicBody->Active = active;
      }
      if (EntityUtils.TryGetCustomAnimator(frame, Entity, out var animator)) {
        animator->Active = active;
      }
      if (EntityUtils.TryGetCombat(frame, Entity, out var combat)) {
        combat->Active = active;
      }
      if (EntityUtils.TryGetEdgeGrab(frame, Entity, out var edgeGrab)) {
        edgeGrab->Active = active;
      }
      if (EntityUtils.TryGetInputBuffer(frame, Entity, out var inputBuffer)) {
        inputBuffer->Active = active;
      }
      if (EntityUtils.TryGetCameraTarget(frame, Entity, out var cameraTarget)) {
        cameraTarget->Active = active;
        cameraTarget->Visible = active;
      }
    }
    /// <summary>
    /// Booleans map to 1 or 0 and entity references to their Index, so a visible entity returns 1.
    /// Any variable not listed returns default, which is zero.
    /// </summary>
    public Photon.Deterministic.FP GetValue(GameEntityVariable variable) {
      switch (variable) {
        case GameEntityVariable.Visible: return Visible ? 1 : 0;
        case GameEntityVariable.CostumeIndex: return CostumeIndex;
        case GameEntityVariable.FacingDirection: return FacingDirection;
        case GameEntityVariable.SmoothRotationStart: return SmoothRotationStart;
        case GameEntityVariable.Rotation: return Rotation;
        case GameEntityVariable.RootRotation: return RootRotation;
        case GameEntityVariable.Scale: return Scale;
        case GameEntityVariable.RotationPivotX: return RotationPivot.X;
        case GameEntityVariable.RotationPivotY: return RotationPivot.Y;
        case GameEntityVariable.NameID: return ID;
        case GameEntityVariable.EntityType: return (int)EntityType;
        case GameEntityVariable.Index: return Entity.Index;
        case GameEntityVariable.OwnerIndex: return Owner.Index;
        case GameEntityVariable.OriginalOwnerIndex: return OriginalOwner.Index;
        case GameEntityVariable.LastSpawnedEntityIndex: return LastSpawned.Index;
      }
      return default;
    }
    /// <summary>
    /// Visible goes through UpdateVisibility so the event fires. CostumeIndex is rounded, so 2.6
    /// becomes 3. FacingDirection keeps only the sign, so -0.5 becomes -1, and it needs this
    /// entity's component pointer for UpdateFacingDirection. NameID, EntityType, Index and the
    /// other reference indices are read-only and ignored here.
    /// </summary>
    public unsafe void SetValue(Frame frame, GameEntityVariable variable, Photon.Deterministic.FP value) {
      switch (variable) {
        case GameEntityVariable.Visible: UpdateVisibility(frame, value.ToBoolean()); break;
        case GameEntityVariable.CostumeIndex: CostumeIndex = FPMath.RoundToInt(value); break;
        case GameEntityVariable.FacingDirection: if (EntityUtils.TryGetGameEntity(frame, Entity, out var gameEntity)) { UpdateFacingDirection(frame, gameEntity, FPMath.SignInt(value)); } break;
        case GameEntityVariable.SmoothRotationStart: SmoothRotationStart = value; break;
        case GameEntityVariable.Rotation: Rotation = value; break;
        case GameEntityVariable.RootRotation: RootRotation = value; break;
        case GameEntityVariable.Scale: Scale = value; break;
        case GameEntityVariable.RotationPivotX: RotationPivot.X = value; break;
        case GameEntityVariable.RotationPivotY: RotationPivot.Y = value; break;
        case GameEntityVariable.OwnerIndex:
          // The result of the index lookup is ignored, so combat is told about Owner whatever it
          // ended up as.
          EntityUtils.TryFindFromIndex(frame, (int)value, out Owner);
          if (EntityUtils.TryGetCombat(frame, Entity, out var combat)) {
            combat->OnChangeOwner(frame, Owner);
          }
          break;
      }
    }
    /// <summary>
    /// Raises the event on every call, even when the value is unchanged.
    /// </summary>
    public void UpdateVisibility(Frame frame, bool visible) {
      Visible = visible;
      frame.Events.GameEntityVisibilityChanged(Entity, Visible);
    }
    /// <summary>
    /// Stores the new facing, then has the physics body, if there is one, reapply ground rotation
    /// through the given component pointer.
    /// </summary>
    public unsafe void UpdateFacingDirection(Frame frame, GameEntity* gameEntity, int facingDirection) {
      FacingDirection = facingDirection;
      if (EntityUtils.TryGetPhysicsBody(frame, Entity, out var physicsBody)) {
        physicsBody->UseGroundRotation(frame, gameEntity, true);
      }
    }
    /// <summary>
    /// Reads the current facing from the pointed-to component, not from this copy; 1 becomes -1 and
    /// -1 becomes 1.
    /// </summary>
    public unsafe void InvertFacingDirection(Frame frame, GameEntity* gameEntity) {
      UpdateFacingDirection(frame, gameEntity, gameEntity->FacingDirection * -1);
    }
    /// <summary>
    /// In 3D mode the conversion already applies Position3D through the TRS matrix, so position is
    /// added only on the 2D path.
    /// </summary>
    public FPVector2 LocalToWorldPoint(FPVector2 position, FPVector2 point, Boolean ignoreScale = false) { 
      return (UseTransform3D? ConvertToRelativePoint(point, ignoreScale) : ConvertToRelativePoint(point, ignoreScale) + position);
    }
    /// <summary>
    /// 2D path: scale the point, mirror X by facing, rotate around the scaled pivot by Rotation *
    /// facing, then around the origin by RootRotation * facing. For example, point (1,0) with scale
    /// 2, facing -1 and zero rotations gives (-2,0). The 3D path transforms the original point with
    /// unit scale, so Scale and ignoreScale do not change its result.
    /// </summary>
    public FPVector2 ConvertToRelativePoint(FPVector2 point, Boolean ignoreScale = false) {
      var relPos = point;
      if (!ignoreScale) {
        relPos = relPos * Scale;
      }
      if (UseTransform3D) {
        relPos = FPMatrix4x4.TRS(Position3D, Rotation3D, FPVector3.One).MultiplyPoint3x4(point.ToFPVector3()).ToFPVector2();
      } else {
        relPos.X *= FacingDirection;
        relPos = MathUtils.RotatePointAroundPivot(relPos, RotationPivot * Scale, Rotation * FacingDirection);
        relPos = MathUtils.RotatePointAroundPivot(relPos, FPVector2.Zero, RootRotation * FacingDirection);
      }
      return relPos;
    }
  }
}
