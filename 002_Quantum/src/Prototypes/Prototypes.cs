/*
 * Turns serializable, inspector-editable descriptions of stage, state-machine, status-effect and
 * character data into the matching simulation structs on a frame. Each component prototype follows
 * one path: AddToEntity starts from a default struct, Materialize fills it from the prototype's
 * fields, and the frame's Set stores the struct on the entity. Struct prototypes offer only
 * Materialize, and their owners call it to fill nested fields or list items. Map entity ids and
 * strings are resolved through PrototypeValidator with one shared materialization context. Arrays
 * become collections allocated on the frame passed in, so the frame given to Materialize is the
 * one that owns those collections.
 */
namespace Quantum.Prototypes {
  using System;
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Collections;
  using Quantum.Core;
  using Quantum.Inspector;
  using Quantum.Prototypes;
  using Byte = System.Byte;
  using SByte = System.SByte;
  using Int16 = System.Int16;
  using UInt16 = System.UInt16;
  using Int32 = System.Int32;
  using UInt32 = System.UInt32;
  using Int64 = System.Int64;
  using UInt64 = System.UInt64;
  using Boolean = System.Boolean;
  using String = System.String;
  using Object = System.Object;
  using FlagsAttribute = System.FlagsAttribute;
  using SerializableAttribute = System.SerializableAttribute;
  using MethodImplAttribute = System.Runtime.CompilerServices.MethodImplAttribute;
  
  #region Prototypes
  
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StageBounds))]
  public sealed unsafe partial class StageBounds_Prototype : ComponentPrototype<Quantum.StageBounds> {
    /// <summary>
    /// Both corners are copied unchanged, so whatever ordering the prototype holds between TopLeft
    /// and BottomRight is what the component gets.
    /// </summary>
    public Photon.Deterministic.FPVector2 TopLeft;
    public Photon.Deterministic.FPVector2 BottomRight;
    /// <summary>
    /// Builds the component from default on the stack, fills it, then stores it. Returns true only
    /// when Set reports ComponentAdded; any other SetResult gives false even though Set was still
    /// called.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.StageBounds component = default;
      // The cast is needed because Materialize takes the concrete Frame type; an f of another
      // FrameBase type throws InvalidCastException here, before anything is stored.
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Plain value copies with no allocation or entity lookup, so the frame and context go unused.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.StageBounds result, in PrototypeMaterializationContext context) {
      result.BottomRight = this.BottomRight;
      result.TopLeft = this.TopLeft;
    }
    /// <summary>
    /// Double dispatch: the cast picks the Visit overload for this prototype type at compile time,
    /// and a visitor of any other type throws InvalidCastException. The other classes cast through
    /// Object first, which reaches the same overload.
    /// </summary>
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StageEdge))]
  public sealed unsafe partial class StageEdge_Prototype : ComponentPrototype<Quantum.StageEdge> {
    /// <summary>
    /// Active is copied as a QBoolean; EdgeSide is cast to the runtime enum in Materialize.
    /// </summary>
    public Quantum.QBoolean Active;
    public EdgeSide_Prototype EdgeSide;
    /// <summary>
    /// Hidden from the inspector; at materialize time the map entity id is turned into an entity
    /// reference through the context.
    /// </summary>
    [HideInInspectorAttribute()]
    public Quantum.MapEntityId GrabbedEntity;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.StageEdge component = default;
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.StageEdge result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      // The cast keeps the numeric value, so EdgeSide_Prototype and Quantum.EdgeSide must keep
      // matching member values for the mapping to hold.
      result.EdgeSide = (Quantum.EdgeSide)this.EdgeSide;
      // FindMapEntity writes result.GrabbedEntity through an out parameter, so the field is always
      // overwritten, whatever the id resolves to.
      PrototypeValidator.FindMapEntity(this.GrabbedEntity, context, out result.GrabbedEntity);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)(Object)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StageEntity))]
  public sealed unsafe partial class StageEntity_Prototype : StructPrototype {
    /// <summary>
    /// Resolved to an entity reference when the owning prototype materializes this struct.
    /// </summary>
    public Quantum.MapEntityId Entity;
    /// <summary>
    /// The inspector caps Id at 126 bytes of UTF-16, while Materialize passes a capacity of 128.
    /// </summary>
    [MaxStringByteCountAttribute(126, "Unicode")]
    public System.String Id;
  
    /// <summary>
    /// There is no AddToEntity or Dispatch: this struct is only filled when another prototype
    /// materializes it, so entity lookups use that caller's context.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.StageEntity result, in PrototypeMaterializationContext context) {
      PrototypeValidator.FindMapEntity(this.Entity, context, out result.Entity);
      // Converts the managed string into the fixed-size string field, with 128 as the capacity
      // argument.
      PrototypeValidator.AssignQString(this.Id, 128, context, ref result.Id);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StageHazardSpawnArea))]
  public sealed unsafe partial class StageHazardSpawnArea_Prototype : ComponentPrototype<Quantum.StageHazardSpawnArea> {
    /// <summary>
    /// Both corners are copied unchanged into the component, with no check on their ordering.
    /// </summary>
    public Photon.Deterministic.FPVector2 TopLeft;
    public Photon.Deterministic.FPVector2 BottomRight;
    /// <summary>
    /// Cast to Quantum.HazardSpawnDirection by underlying value, so both enums must keep matching
    /// member values.
    /// </summary>
    public HazardSpawnDirection_Prototype SpawnDirection;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.StageHazardSpawnArea component = default;
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Each assignment is independent, so the order of the three writes does not affect the result.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.StageHazardSpawnArea result, in PrototypeMaterializationContext context) {
      result.BottomRight = this.BottomRight;
      result.SpawnDirection = (Quantum.HazardSpawnDirection)this.SpawnDirection;
      result.TopLeft = this.TopLeft;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)(Object)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StageSFX))]
  public sealed unsafe partial class StageSFX_Prototype : ComponentPrototype<Quantum.StageSFX> {
    /// <summary>
    /// Starts as an empty array rather than null so Materialize can read Length directly; a null
    /// here would throw NullReferenceException in Materialize.
    /// </summary>
    [DynamicCollectionAttribute()]
    public SFXToExecute_Prototype[] EventIDList = new SFXToExecute_Prototype[0];
    /// <summary>
    /// Both flags are copied as QBoolean values.
    /// </summary>
    public Quantum.QBoolean UpdateSoundPosition;
    public Quantum.QBoolean PlayOnStart;
    public StageExecutionMode_Prototype ExecutionMode;
    /// <summary>
    /// Returns true only when Set reports ComponentAdded.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.StageSFX component = default;
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.StageSFX result, in PrototypeMaterializationContext context) {
      // An empty array stores a default list pointer and allocates nothing, so readers of
      // EventIDList must handle that unallocated value, not an empty list.
      if (this.EventIDList.Length == 0) {
        result.EventIDList = default;
      } else {
        // Allocates a frame-owned list sized to the array, e.g. three entries give capacity 3, and
        // stores its pointer in result before filling, so the list lives on the frame's heap
        // rather than with the prototype.
        QList< Quantum.SFXToExecute > list = frame.AllocateList(out QListPtr<SFXToExecute> __EventIDList, this.EventIDList.Length); result.EventIDList = __EventIDList;
        for (Int32 i = 0; i < this.EventIDList.Length; ++i) {
          Quantum.SFXToExecute item = default;
          // Each entry materializes through its own prototype into a fresh default item and is
          // added in array order, so index i of the array becomes index i of the list.
          this.EventIDList[i].Materialize(frame, ref item, context);
          list.Add(item);
        }
      }
      // Cast by underlying value into the runtime enum.
      result.ExecutionMode = (Quantum.StageExecutionMode)this.ExecutionMode;
      result.PlayOnStart = this.PlayOnStart;
      result.UpdateSoundPosition = this.UpdateSoundPosition;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)(Object)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StageTimeline))]
  public sealed unsafe partial class StageTimeline_Prototype : ComponentPrototype<Quantum.StageTimeline> {
    /// <summary>
    /// Both fixed-point values are copied unchanged; neither sign nor a zero interval is checked
    /// here.
    /// </summary>
    public Photon.Deterministic.FP StageFrameTime;
    public Photon.Deterministic.FP FrameCheckInterval;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.StageTimeline component = default;
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Plain copies with no allocation, so the frame and context go unused.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.StageTimeline result, in PrototypeMaterializationContext context) {
      result.FrameCheckInterval = this.FrameCheckInterval;
      result.StageFrameTime = this.StageFrameTime;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)(Object)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StateMachine))]
  public sealed unsafe partial class StateMachine_Prototype : ComponentPrototype<Quantum.StateMachine> {
    /// <summary>
    /// These hidden arrays start empty, so a fresh prototype leaves the matching collections
    /// unallocated in the component.
    /// </summary>
    [HideInInspectorAttribute()]
    [DynamicCollectionAttribute()]
    public Int32[] UpdateExtraGroups = new Int32[0];
    [HideInInspectorAttribute()]
    [DynamicCollectionAttribute()]
    public Quantum.AssetGuid[] ExecutedBehaviours = new Quantum.AssetGuid[0];
    [HideInInspectorAttribute()]
    [DynamicCollectionAttribute()]
    public Quantum.AssetGuid[] FinishedBehaviours = new Quantum.AssetGuid[0];
    [HideInInspectorAttribute()]
    [DynamicCollectionAttribute()]
    public ScheduledBehaviour_Prototype[] ScheduledBehaviours = new ScheduledBehaviour_Prototype[0];
    /// <summary>
    /// Each entry pairs a string key with an FP value; Materialize turns the array into a frame
    /// dictionary.
    /// </summary>
    [HideInInspectorAttribute()]
    [DictionaryAttribute()]
    [DynamicCollectionAttribute()]
    public DictionaryEntry_QString128_FP_Prototype[] Values = new DictionaryEntry_QString128_FP_Prototype[0];
    public Quantum.QBoolean Active;
    /// <summary>
    /// The inspector caps this name at 62 bytes of UTF-16; Materialize passes a capacity of 64.
    /// </summary>
    [HideInInspectorAttribute()]
    [MaxStringByteCountAttribute(62, "Unicode")]
    public System.String CurrentStateName;
    /// <summary>
    /// The state hashes and counters are plain ints copied unchanged, with no check that they agree
    /// with CurrentStateName.
    /// </summary>
    [HideInInspectorAttribute()]
    public Int32 CurrentStateHash;
    [HideInInspectorAttribute()]
    public Int32 CurrentStateHashOverride;
    public Quantum.MapEntityId Entity;
    [HideInInspectorAttribute()]
    public Int32 NextStateHash;
    [HideInInspectorAttribute()]
    public Int32 PreviousStateHash;
    [HideInInspectorAttribute()]
    public Int32 StateChangesInFrame;
    /// <summary>
    /// The asset reference is copied as is; nothing here loads or checks the referenced data.
    /// </summary>
    public Quantum.AssetRefStateMachineData StateMachineData;
    [HideInInspectorAttribute()]
    public Photon.Deterministic.FP SpeedMultiplier;
    [HideInInspectorAttribute()]
    public Photon.Deterministic.FP UpdateCooldown;
    [HideInInspectorAttribute()]
    public Photon.Deterministic.FP TimeSinceLastUpdate;
    [HideInInspectorAttribute()]
    public Photon.Deterministic.FP StateTime;
    /// <summary>
    /// Returns true only when Set reports ComponentAdded.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.StateMachine component = default;
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Copies every scalar, string and entity field, and allocates each collection only when its
    /// array is non-empty, so the component can hold any mix of allocated and default collections.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.StateMachine result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      result.CurrentStateHash = this.CurrentStateHash;
      result.CurrentStateHashOverride = this.CurrentStateHashOverride;
      PrototypeValidator.AssignQString(this.CurrentStateName, 64, context, ref result.CurrentStateName);
      PrototypeValidator.FindMapEntity(this.Entity, context, out result.Entity);
      // An empty array leaves the set pointer at default and allocates nothing.
      if (this.ExecutedBehaviours.Length == 0) {
        result.ExecutedBehaviours = default;
      } else {
        // The set is sized to the array length, but adding to a hash set keeps one entry per GUID,
        // so a repeated GUID makes the set count smaller than the array length.
        QHashSet< Quantum.AssetGuid > set = frame.AllocateHashSet(out QHashSetPtr<AssetGuid> __ExecutedBehaviours, this.ExecutedBehaviours.Length); result.ExecutedBehaviours = __ExecutedBehaviours;
        for (Int32 i = 0; i < this.ExecutedBehaviours.Length; ++i) {
          Quantum.AssetGuid item = default;
          item = this.ExecutedBehaviours[i];
          set.Add(item);
        }
      }
      if (this.FinishedBehaviours.Length == 0) {
        result.FinishedBehaviours = default;
      } else {
        // Built the same way as ExecutedBehaviours, on its own allocation.
        QHashSet< Quantum.AssetGuid > set = frame.AllocateHashSet(out QHashSetPtr<AssetGuid> __FinishedBehaviours, this.FinishedBehaviours.Length); result.FinishedBehaviours = __FinishedBehaviours;
        for (Int32 i = 0; i < this.FinishedBehaviours.Length; ++i) {
          Quantum.AssetGuid item = default;
          item = this.FinishedBehaviours[i];
          set.Add(item);
        }
      }
      result.NextStateHash = this.NextStateHash;
      result.PreviousStateHash = this.PreviousStateHash;
      if (this.ScheduledBehaviours.Length == 0) {
        result.ScheduledBehaviours = default;
      } else {
        // Each scheduled entry is materialized through its own prototype and added in array order.
        QList< Quantum.ScheduledBehaviour > list = frame.AllocateList(out QListPtr<ScheduledBehaviour> __ScheduledBehaviours, this.ScheduledBehaviours.Length); result.ScheduledBehaviours = __ScheduledBehaviours;
        for (Int32 i = 0; i < this.ScheduledBehaviours.Length; ++i) {
          Quantum.ScheduledBehaviour item = default;
          this.ScheduledBehaviours[i].Materialize(frame, ref item, context);
          list.Add(item);
        }
      }
      result.SpeedMultiplier = this.SpeedMultiplier;
      result.StateChangesInFrame = this.StateChangesInFrame;
      result.StateMachineData = this.StateMachineData;
      result.StateTime = this.StateTime;
      result.TimeSinceLastUpdate = this.TimeSinceLastUpdate;
      result.UpdateCooldown = this.UpdateCooldown;
      // Group ids are copied into a frame list in array order; an empty array leaves the pointer
      // at default.
      if (this.UpdateExtraGroups.Length == 0) {
        result.UpdateExtraGroups = default;
      } else {
        QList< Int32 > list = frame.AllocateList(out QListPtr<Int32> __UpdateExtraGroups, this.UpdateExtraGroups.Length); result.UpdateExtraGroups = __UpdateExtraGroups;
        for (Int32 i = 0; i < this.UpdateExtraGroups.Length; ++i) {
          Int32 item = default;
          item = this.UpdateExtraGroups[i];
          list.Add(item);
        }
      }
      // An empty array allocates no dictionary and leaves Values at default.
      if (this.Values.Length == 0) {
        result.Values = default;
      } else {
        // The dictionary is sized to the entry count and its pointer is stored in result before
        // any entry is inserted.
        QDictionary< Quantum.QString128, Photon.Deterministic.FP > dictionary = frame.AllocateDictionary(out QDictionaryPtr<QString128, FP> __Values, this.Values.Length); result.Values = __Values;
        for (Int32 i = 0; i < this.Values.Length; ++i) {
          Quantum.QString128 key = default;
          Photon.Deterministic.FP value = default;
          // Each key string becomes a 128-byte capacity QString before insertion, so the
          // dictionary is keyed by the fixed-size string, not the managed one.
          PrototypeValidator.AssignQString(this.Values[i].Key, 128, context, ref key);
          value = this.Values[i].Value;
          // Insertion goes through PrototypeValidator with the context instead of a direct Add, so
          // a repeated key is handled by the validator rather than by this loop.
          PrototypeValidator.AddToDictionary(dictionary, key, value, context);
        }
      }
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)(Object)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.Static))]
  public sealed unsafe partial class Static_Prototype : ComponentPrototype<Quantum.Static> {
    /// <summary>
    /// Never read: Materialize copies nothing, so the added component is exactly its default value.
    /// </summary>
    [HideInInspectorAttribute()]
    public Int32 _empty_prototype_dummy_field_;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.Static component = default;
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Nothing to copy, so AddToEntity stores default(Static) and its return value depends only on
    /// whether Set added the component.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.Static result, in PrototypeMaterializationContext context) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)(Object)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StaticRotation))]
  public sealed unsafe partial class StaticRotation_Prototype : ComponentPrototype<Quantum.StaticRotation> {
    /// <summary>
    /// The rotation is copied unchanged; no range or normalization is applied.
    /// </summary>
    public Photon.Deterministic.FP Rotation;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.StaticRotation component = default;
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.StaticRotation result, in PrototypeMaterializationContext context) {
      result.Rotation = this.Rotation;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)(Object)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StatusEffectAttribute))]
  public sealed unsafe partial class StatusEffectAttribute_Prototype : StructPrototype {
    /// <summary>
    /// Three fixed-point values; Materialize is called in place on a field of
    /// StatusEffectsModifiers rather than through AddToEntity.
    /// </summary>
    public Photon.Deterministic.FP MultiplierBaseValue;
    public Photon.Deterministic.FP AddBaseValue;
    public Photon.Deterministic.FP FixedValue;
  
    public void Materialize(Frame frame, ref Quantum.StatusEffectAttribute result, in PrototypeMaterializationContext context) {
      result.AddBaseValue = this.AddBaseValue;
      result.FixedValue = this.FixedValue;
      result.MultiplierBaseValue = this.MultiplierBaseValue;
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StatusEffectAttributeModifier))]
  public sealed unsafe partial class StatusEffectAttributeModifier_Prototype : StructPrototype {
    /// <summary>
    /// Hidden from the inspector and copied unchanged; nothing here checks it against any entity or
    /// effect.
    /// </summary>
    [HideInInspectorAttribute()]
    public Int32 OriginId;
    public Photon.Deterministic.FP Value;
    /// <summary>
    /// Cast by underlying value into Quantum.StatusEffectModifierOperation in Materialize.
    /// </summary>
    public StatusEffectModifierOperation_Prototype Operation;
  
    /// <summary>
    /// Called once per list entry by StatusEffectsModifiers, writing into a fresh default item each
    /// time.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.StatusEffectAttributeModifier result, in PrototypeMaterializationContext context) {
      result.Operation = (Quantum.StatusEffectModifierOperation)this.Operation;
      result.OriginId = this.OriginId;
      result.Value = this.Value;
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StatusEffectsHolder))]
  public sealed unsafe partial class StatusEffectsHolder_Prototype : ComponentPrototype<Quantum.StatusEffectsHolder> {
    /// <summary>
    /// Hidden and empty by default, so a fresh prototype gives the component an unallocated effect
    /// list.
    /// </summary>
    [HideInInspectorAttribute()]
    [DynamicCollectionAttribute()]
    public RuntimeStatusEffect_Prototype[] ActiveStatusEffects = new RuntimeStatusEffect_Prototype[0];
    public Quantum.MapEntityId Entity;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.StatusEffectsHolder component = default;
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// The effect list is built before the entity lookup; the two steps are independent.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.StatusEffectsHolder result, in PrototypeMaterializationContext context) {
      if (this.ActiveStatusEffects.Length == 0) {
        result.ActiveStatusEffects = default;
      } else {
        // Sized to the array length and filled in array order, each effect through its own
        // prototype.
        QList< Quantum.RuntimeStatusEffect > list = frame.AllocateList(out QListPtr<RuntimeStatusEffect> __ActiveStatusEffects, this.ActiveStatusEffects.Length); result.ActiveStatusEffects = __ActiveStatusEffects;
        for (Int32 i = 0; i < this.ActiveStatusEffects.Length; ++i) {
          Quantum.RuntimeStatusEffect item = default;
          this.ActiveStatusEffects[i].Materialize(frame, ref item, context);
          list.Add(item);
        }
      }
      // Resolves the map entity id through the context and always writes result.Entity.
      PrototypeValidator.FindMapEntity(this.Entity, context, out result.Entity);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)(Object)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StatusEffectsModifiers))]
  public sealed unsafe partial class StatusEffectsModifiers_Prototype : ComponentPrototype<Quantum.StatusEffectsModifiers> {
    /// <summary>
    /// The three modifier arrays share one element prototype, but each becomes a separate frame
    /// list.
    /// </summary>
    [DynamicCollectionAttribute()]
    public StatusEffectAttributeModifier_Prototype[] KnockbackModifiers = new StatusEffectAttributeModifier_Prototype[0];
    [DynamicCollectionAttribute()]
    public StatusEffectAttributeModifier_Prototype[] DamageModifiers = new StatusEffectAttributeModifier_Prototype[0];
    public Quantum.MapEntityId Entity;
    public Photon.Deterministic.FP OriginalScale;
    [DynamicCollectionAttribute()]
    public StatusEffectAttributeModifier_Prototype[] ScaleModifiers = new StatusEffectAttributeModifier_Prototype[0];
    /// <summary>
    /// Each attribute prototype is materialized in place into the matching field; a null attribute
    /// throws NullReferenceException in Materialize.
    /// </summary>
    public StatusEffectAttribute_Prototype KnockbackAttribute;
    public StatusEffectAttribute_Prototype DamageAttribute;
    public StatusEffectAttribute_Prototype ScaleAttribute;
    /// <summary>
    /// Returns true only when Set reports ComponentAdded.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.StatusEffectsModifiers component = default;
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Handles damage, knockback and scale the same way: the attribute struct is filled by ref in
    /// place, then its modifier list is built only if the array is non-empty.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.StatusEffectsModifiers result, in PrototypeMaterializationContext context) {
      this.DamageAttribute.Materialize(frame, ref result.DamageAttribute, context);
      if (this.DamageModifiers.Length == 0) {
        result.DamageModifiers = default;
      } else {
        // Each list gets its own allocation and pointer, so the three modifier lists never share
        // storage even though their element type is the same.
        QList< Quantum.StatusEffectAttributeModifier > list = frame.AllocateList(out QListPtr<StatusEffectAttributeModifier> __DamageModifiers, this.DamageModifiers.Length); result.DamageModifiers = __DamageModifiers;
        for (Int32 i = 0; i < this.DamageModifiers.Length; ++i) {
          Quantum.StatusEffectAttributeModifier item = default;
          this.DamageModifiers[i].Materialize(frame, ref item, context);
          list.Add(item);
        }
      }
      // The entity lookup sits between the damage and knockback steps; its position does not
      // affect the other fields.
      PrototypeValidator.FindMapEntity(this.Entity, context, out result.Entity);
      this.KnockbackAttribute.Materialize(frame, ref result.KnockbackAttribute, context);
      if (this.KnockbackModifiers.Length == 0) {
        result.KnockbackModifiers = default;
      } else {
        QList< Quantum.StatusEffectAttributeModifier > list = frame.AllocateList(out QListPtr<StatusEffectAttributeModifier> __KnockbackModifiers, this.KnockbackModifiers.Length); result.KnockbackModifiers = __KnockbackModifiers;
        for (Int32 i = 0; i < this.KnockbackModifiers.Length; ++i) {
          Quantum.StatusEffectAttributeModifier item = default;
          this.KnockbackModifiers[i].Materialize(frame, ref item, context);
          list.Add(item);
        }
      }
      // OriginalScale is a plain fixed-point copy, separate from ScaleAttribute and its modifiers.
      result.OriginalScale = this.OriginalScale;
      this.ScaleAttribute.Materialize(frame, ref result.ScaleAttribute, context);
      if (this.ScaleModifiers.Length == 0) {
        result.ScaleModifiers = default;
      } else {
        // Built like the damage list, in array order with capacity equal to the array length.
        QList< Quantum.StatusEffectAttributeModifier > list = frame.AllocateList(out QListPtr<StatusEffectAttributeModifier> __ScaleModifiers, this.ScaleModifiers.Length); result.ScaleModifiers = __ScaleModifiers;
        for (Int32 i = 0; i < this.ScaleModifiers.Length; ++i) {
          Quantum.StatusEffectAttributeModifier item = default;
          this.ScaleModifiers[i].Materialize(frame, ref item, context);
          list.Add(item);
        }
      }
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)(Object)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StellarCharacter))]
  public sealed unsafe partial class StellarCharacter_Prototype : ComponentPrototype<Quantum.StellarCharacter> {
    public Quantum.MapEntityId Entity;
    public Quantum.QBoolean Active;
    public Int32 CharacterID;
    /// <summary>
    /// Limits differ by encoding: 62 bytes hold 31 UTF-16 characters for PlayerID, while the UTF-8
    /// Nickname fits 62 ASCII characters or fewer when multi-byte characters are used.
    /// </summary>
    [MaxStringByteCountAttribute(62, "Unicode")]
    public System.String PlayerID;
    /// <summary>
    /// Copied unchanged; nothing here checks it against the players in the session.
    /// </summary>
    public Quantum.PlayerRef PlayerRef;
    /// <summary>
    /// PartnerCharacterIndex and SpawnOrder are plain ints with no range check.
    /// </summary>
    public Int32 PartnerCharacterIndex;
    public Int32 SpawnOrder;
    [MaxStringByteCountAttribute(62, "UTF-8")]
    public System.String Nickname;
    public Quantum.QBoolean StartDisabled;
    /// <summary>
    /// Returns true only when Set reports ComponentAdded.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.StellarCharacter component = default;
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.StellarCharacter result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      result.CharacterID = this.CharacterID;
      PrototypeValidator.FindMapEntity(this.Entity, context, out result.Entity);
      // Nickname uses the UTF-8 conversion and PlayerID the UTF-16 one, both with capacity 64,
      // matching their inspector encodings.
      PrototypeValidator.AssignQStringUtf8(this.Nickname, 64, context, ref result.Nickname);
      result.PartnerCharacterIndex = this.PartnerCharacterIndex;
      PrototypeValidator.AssignQString(this.PlayerID, 64, context, ref result.PlayerID);
      // The remaining fields are value copies with no lookups.
      result.PlayerRef = this.PlayerRef;
      result.SpawnOrder = this.SpawnOrder;
      result.StartDisabled = this.StartDisabled;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)(Object)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.StellarNPC))]
  public sealed unsafe partial class StellarNPC_Prototype : ComponentPrototype<Quantum.StellarNPC> {
    public Quantum.MapEntityId Entity;
    public Quantum.QBoolean Active;
    /// <summary>
    /// Copied unchanged, so any int, including negatives, reaches the component.
    /// </summary>
    public Int32 Difficulty;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.StellarNPC component = default;
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Two plain copies plus one entity lookup through the context.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.StellarNPC result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      result.Difficulty = this.Difficulty;
      PrototypeValidator.FindMapEntity(this.Entity, context, out result.Entity);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)(Object)visitor).Visit(this);
    }
  }
  [System.SerializableAttribute()]
  [PrototypeAttribute(typeof(Quantum.SuperBoostVolume))]
  public sealed unsafe partial class SuperBoostVolume_Prototype : ComponentPrototype<Quantum.SuperBoostVolume> {
    public Quantum.MapEntityId Entity;
    /// <summary>
    /// Cast by underlying value into Quantum.SuperBoostDirection in Materialize.
    /// </summary>
    public SuperBoostDirection_Prototype Direction;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      Quantum.SuperBoostVolume component = default;
      Materialize((Frame)f, ref component, context);
      return f.Set(entity, component) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// The direction cast and the entity lookup are independent, so their order does not matter.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.SuperBoostVolume result, in PrototypeMaterializationContext context) {
      result.Direction = (Quantum.SuperBoostDirection)this.Direction;
      PrototypeValidator.FindMapEntity(this.Entity, context, out result.Entity);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)(Object)visitor).Visit(this);
    }
  }
  #endregion
}
