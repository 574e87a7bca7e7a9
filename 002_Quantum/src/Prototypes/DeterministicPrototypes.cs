/*
 * Turns editor-authored prototype data into runtime components and structs in a simulation frame.
 * For components, AddToEntity builds a default value, fills it through Materialize and stores it
 * on the entity with Frame.Set. Materialize copies plain values, converts enum prototypes by cast,
 * and resolves MapEntityId references through PrototypeValidator.FindMapEntity using the shared
 * materialization context. It passes nested struct prototypes the target field by ref. Arrays
 * marked as dynamic collections become frame-allocated lists, or the default list when empty.
 * Dispatch hands the component prototype to a ComponentPrototypeVisitor, and struct prototypes
 * only expose Materialize for the prototypes that embed them.
 */
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Materializes a DestroyEntitiesManager whose only data is a list of entity references resolved
  /// from map entity ids at load time.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(DestroyEntitiesManager))]
  public sealed class DestroyEntitiesManager_Prototype : ComponentPrototype<DestroyEntitiesManager> {
    /// <summary>
    /// Must not be null, because Materialize reads Length directly; it starts as an empty array,
    /// which materializes to the default list.
    /// </summary>
    [DynamicCollectionAttribute]
    public MapEntityId[] EntitiesToDestroy = new MapEntityId[0];
    /// <summary>
    /// Returns true only when Set reports ComponentAdded, so any other SetResult gives false even
    /// though the materialized value was still written.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      DestroyEntitiesManager result = default;
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// In the AddToEntity path, result starts as default, so the current EntitiesToDestroy value
    /// passed to AllocateList is the default list.
    /// </summary>
    public void Materialize(Frame frame, ref DestroyEntitiesManager result, in PrototypeMaterializationContext context) {
      // An empty array allocates nothing and leaves the list field default, so systems reading it
      // must handle a default list.
      if (EntitiesToDestroy.Length == 0) {
        result.EntitiesToDestroy = default;
      } else {
        // The capacity equals the array length, so three ids give a list sized for three, filled
        // in index order 0, 1, 2.
        var list = frame.AllocateList<EntityRef>(result.EntitiesToDestroy, EntitiesToDestroy.Length);
        for (int i = 0; i < EntitiesToDestroy.Length; ++i) {
          EntityRef tmp = default;
          // Each id is resolved through the shared context into tmp, and the entry is added
          // whatever FindMapEntity yields for that id.
          PrototypeValidator.FindMapEntity(EntitiesToDestroy[i], context, out tmp);
          list.Add(tmp);
        }
        result.EntitiesToDestroy = list;
      }
    }
    /// <summary>
    /// The cast requires the visitor to be a ComponentPrototypeVisitor; a visitor of any other type
    /// throws InvalidCastException here.
    /// </summary>
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Copies the editor settings for a keyframe-driven stage element straight into the component,
  /// with no entity resolution or allocation.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(DynamicStageElement))]
  public sealed class DynamicStageElement_Prototype : ComponentPrototype<DynamicStageElement> {
    public Quantum.QBoolean Active;
    public LoopMode_Prototype LoopMode;
    public Quantum.QBoolean BackwardsMode;
    /// <summary>
    /// CurrentFrame is a fixed-point FP value, so the starting playback position can be fractional
    /// rather than a whole frame index.
    /// </summary>
    public Photon.Deterministic.FP CurrentFrame;
    public Quantum.AssetRefTransformKeyFramesData TransformKeyFramesData;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      DynamicStageElement result = default;
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Each assignment targets its own field, so the order of the copies does not change the
    /// resulting component.
    /// </summary>
    public void Materialize(Frame frame, ref DynamicStageElement result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      result.BackwardsMode = this.BackwardsMode;
      result.CurrentFrame = this.CurrentFrame;
      // The prototype enum is converted by explicit cast, so its values must line up with the
      // runtime LoopMode values.
      result.LoopMode = (LoopMode)this.LoopMode;
      result.TransformKeyFramesData = this.TransformKeyFramesData;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Builds an EdgeGrab component, and most of its fields are hidden in the inspector while still
  /// being copied on materialization.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(EdgeGrab))]
  public sealed class EdgeGrab_Prototype : ComponentPrototype<EdgeGrab> {
    public Quantum.QBoolean Active;
    public Quantum.MapEntityId Entity;
    /// <summary>
    /// Hidden fields still take part in Materialize, so any value serialized into them reaches the
    /// runtime component.
    /// </summary>
    [Quantum.Inspector.HideInInspectorAttribute]
    public Quantum.MapEntityId EdgeEntity;
    [Quantum.Inspector.HideInInspectorAttribute]
    public Photon.Deterministic.FP EdgeGrabCooldown;
    [Quantum.Inspector.HideInInspectorAttribute]
    public EdgeGrabCondition_Prototype EdgeGrabCondition;
    [Quantum.Inspector.HideInInspectorAttribute]
    public Photon.Deterministic.FP GrabConditionVelocity;
    [Quantum.Inspector.HideInInspectorAttribute]
    public Photon.Deterministic.FPVector2 EdgeHook;
    [Quantum.Inspector.HideInInspectorAttribute]
    public Quantum.QBoolean Interpolate;
    [Quantum.Inspector.HideInInspectorAttribute]
    public SimpleAABB_Prototype CurrentRect;
    [Quantum.Inspector.HideInInspectorAttribute]
    public SimpleAABB_Prototype PreviousRect;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      EdgeGrab result = default;
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Two map entity ids are resolved through the context, two nested rectangle prototypes fill
    /// their fields by ref, and the rest are copied.
    /// </summary>
    public void Materialize(Frame frame, ref EdgeGrab result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      // The nested prototype writes directly into result.CurrentRect through the ref, so nothing
      // is copied back afterwards.
      this.CurrentRect.Materialize(frame, ref result.@CurrentRect, in context);
      // FindMapEntity writes straight into the component field through out, so EdgeEntity holds
      // whatever the context resolves for that id.
      PrototypeValidator.FindMapEntity(this.EdgeEntity, context, out result.@EdgeEntity);
      result.@EdgeGrabCondition = (EdgeGrabCondition)this.EdgeGrabCondition;
      result.@EdgeGrabCooldown = this.EdgeGrabCooldown;
      result.EdgeHook = this.EdgeHook;
      PrototypeValidator.FindMapEntity(this.Entity, context, out result.@Entity);
      result.GrabConditionVelocity = this.GrabConditionVelocity;
      result.Interpolate = this.Interpolate;
      // PreviousRect is filled the same way as CurrentRect, from its own prototype, so the two
      // rectangles can start with different values.
      this.PreviousRect.Materialize(frame, ref result.@PreviousRect, in context);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Materializes the endless-mode manager by copying FP counters and the dialogue flag, then
  /// resolving the Plataforms array into a frame list.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(EndlessGameModeManager))]
  public sealed class EndlessGameModeManager_Prototype : ComponentPrototype<EndlessGameModeManager> {
    public Photon.Deterministic.FP DistanceRunned;
    public Photon.Deterministic.FP SpawnedPlataforms;
    /// <summary>
    /// Must not be null, since Materialize reads its Length; it defaults to an empty array, which
    /// becomes the default list.
    /// </summary>
    [DynamicCollectionAttribute]
    public MapEntityId[] Plataforms = new MapEntityId[0];
    [Quantum.Inspector.HideInInspectorAttribute]
    public Photon.Deterministic.FP RandomPlataformIndex;
    public Quantum.QBoolean HasDialogue;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      EndlessGameModeManager result = default;
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref EndlessGameModeManager result, in PrototypeMaterializationContext context) {
      result.DistanceRunned = this.DistanceRunned;
      result.HasDialogue = this.HasDialogue;
      // With no ids, no list is allocated and the Plataforms field stays default.
      if (Plataforms.Length == 0) {
        result.Plataforms = default;
      } else {
        // The list is sized to the id count, so five ids produce five resolved EntityRef entries
        // kept in array order.
        var list = frame.AllocateList<EntityRef>(result.Plataforms, Plataforms.Length);
        for (int i = 0; i < Plataforms.Length; ++i) {
          EntityRef tmp = default;
          PrototypeValidator.FindMapEntity(Plataforms[i], context, out tmp);
          list.Add(tmp);
        }
        result.Plataforms = list;
      }
      // RandomPlataformIndex is copied as an FP value even though it is hidden in the inspector.
      result.RandomPlataformIndex = this.RandomPlataformIndex;
      result.SpawnedPlataforms = this.SpawnedPlataforms;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Copies the two energy values into the EnergyBar component; both fields are hidden in the
  /// inspector but still materialized.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(EnergyBar))]
  public sealed class EnergyBar_Prototype : ComponentPrototype<EnergyBar> {
    [Quantum.Inspector.HideInInspectorAttribute]
    public Photon.Deterministic.FP CurrentEnergy;
    [Quantum.Inspector.HideInInspectorAttribute]
    public Photon.Deterministic.FP MaxEnergy;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      EnergyBar result = default;
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// MaxEnergy is copied as given, and no relation between CurrentEnergy and MaxEnergy is
    /// enforced here.
    /// </summary>
    public void Materialize(Frame frame, ref EnergyBar result, in PrototypeMaterializationContext context) {
      result.CurrentEnergy = this.CurrentEnergy;
      result.MaxEnergy = this.MaxEnergy;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Struct prototype with no AddToEntity or Dispatch, so it is only materialized by whichever
  /// prototype embeds an EntityHitFilter.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(EntityHitFilter))]
  public sealed class EntityHitFilter_Prototype : StructPrototype {
    public Quantum.QBoolean DamagedByOwner;
    public Quantum.QBoolean DamageOwner;
    public Quantum.QBoolean AlwaysIfTeam;
    public Quantum.QBoolean IsAlwaysEnemy;
    public Quantum.QBoolean IgnoreEnemy;
    public DamageOverride_Prototype DamageOverrideInfo;
    public CombatInteractionPolicy_Prototype CharacterInteractionPolicy;
    public CombatInteractionPolicy_Prototype ProjectileInteractionPolicy;
    public CombatInteractionPolicy_Prototype ItemInteractionPolicy;
    public CombatInteractionPolicy_Prototype HazardInteractionPolicy;
    public CombatInteractionPolicy_Prototype StageInteractionPolicy;
    public CombatInteractionPolicy_Prototype SameOwnerInteractionPolicy;
    /// <summary>
    /// Copies five flags, casts six policy prototypes to CombatInteractionPolicy, and materializes
    /// the nested damage override into its field.
    /// </summary>
    public void Materialize(Frame frame, ref EntityHitFilter result, in PrototypeMaterializationContext context) {
      result.AlwaysIfTeam = this.AlwaysIfTeam;
      result.CharacterInteractionPolicy = (CombatInteractionPolicy)this.CharacterInteractionPolicy;
      // DamageOverrideInfo must be set before this call, because its Materialize is invoked on the
      // field directly.
      this.DamageOverrideInfo.Materialize(frame, ref result.@DamageOverrideInfo, in context);
      result.DamageOwner = this.DamageOwner;
      result.DamagedByOwner = this.DamagedByOwner;
      result.HazardInteractionPolicy = (CombatInteractionPolicy)this.HazardInteractionPolicy;
      result.IgnoreEnemy = this.IgnoreEnemy;
      result.IsAlwaysEnemy = this.IsAlwaysEnemy;
      result.ItemInteractionPolicy = (CombatInteractionPolicy)this.ItemInteractionPolicy;
      result.ProjectileInteractionPolicy = (CombatInteractionPolicy)this.ProjectileInteractionPolicy;
      result.SameOwnerInteractionPolicy = (CombatInteractionPolicy)this.SameOwnerInteractionPolicy;
      result.StageInteractionPolicy = (CombatInteractionPolicy)this.StageInteractionPolicy;
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Builds an EntityModifier from one resolved entity reference and one nested EntityModifierInfo
  /// block.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(EntityModifier))]
  public sealed class EntityModifier_Prototype : ComponentPrototype<EntityModifier> {
    public Quantum.MapEntityId Entity;
    public EntityModifierInfo_Prototype ModifierInfo;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      EntityModifier result = default;
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref EntityModifier result, in PrototypeMaterializationContext context) {
      PrototypeValidator.FindMapEntity(this.Entity, context, out result.@Entity);
      // ModifierInfo is an EntityModifierInfo_Prototype class instance with no initializer, so it
      // must be non-null here or the call throws NullReferenceException.
      this.ModifierInfo.Materialize(frame, ref result.@ModifierInfo, in context);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Holds the two FP multipliers materialized by EntityModifier_Prototype and
  /// EntityModifierTarget_Prototype into their EntityModifierInfo fields.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(EntityModifierInfo))]
  public sealed class EntityModifierInfo_Prototype : StructPrototype {
    public Photon.Deterministic.FP SpeedMultiplier;
    public Photon.Deterministic.FP ScaleMultiplier;
    /// <summary>
    /// Both multipliers are copied unchanged, so a default prototype yields zero multipliers rather
    /// than one.
    /// </summary>
    public void Materialize(Frame frame, ref EntityModifierInfo result, in PrototypeMaterializationContext context) {
      result.ScaleMultiplier = this.ScaleMultiplier;
      result.SpeedMultiplier = this.SpeedMultiplier;
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Materializes a modifier target with one resolved entity, two nested info blocks and two
  /// independent entity lists.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(EntityModifierTarget))]
  public sealed class EntityModifierTarget_Prototype : ComponentPrototype<EntityModifierTarget> {
    public Quantum.MapEntityId Entity;
    /// <summary>
    /// Both id arrays must be non-null, since Materialize reads each Length; each starts as an
    /// empty array.
    /// </summary>
    [DynamicCollectionAttribute]
    [Quantum.Inspector.HideInInspectorAttribute]
    public MapEntityId[] EntityModifiers = new MapEntityId[0];
    [Quantum.Inspector.HideInInspectorAttribute]
    public EntityModifierInfo_Prototype EntityModifier;
    [DynamicCollectionAttribute]
    [Quantum.Inspector.HideInInspectorAttribute]
    public MapEntityId[] PhysicsModifiers = new MapEntityId[0];
    [Quantum.Inspector.HideInInspectorAttribute]
    public PhysicsModifierInfo_Prototype PhysicsModifier;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      EntityModifierTarget result = default;
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// The nested EntityModifier and PhysicsModifier prototypes are class fields called directly,
    /// so both must be non-null when this runs.
    /// </summary>
    public void Materialize(Frame frame, ref EntityModifierTarget result, in PrototypeMaterializationContext context) {
      PrototypeValidator.FindMapEntity(this.Entity, context, out result.@Entity);
      this.EntityModifier.Materialize(frame, ref result.@EntityModifier, in context);
      // The two lists are handled separately, so an empty EntityModifiers array with two
      // PhysicsModifiers ids gives one default list and one allocated list of two.
      if (EntityModifiers.Length == 0) {
        result.EntityModifiers = default;
      } else {
        var list = frame.AllocateList<EntityRef>(result.EntityModifiers, EntityModifiers.Length);
        for (int i = 0; i < EntityModifiers.Length; ++i) {
          EntityRef tmp = default;
          PrototypeValidator.FindMapEntity(EntityModifiers[i], context, out tmp);
          list.Add(tmp);
        }
        result.EntityModifiers = list;
      }
      this.PhysicsModifier.Materialize(frame, ref result.@PhysicsModifier, in context);
      // The same allocate-and-resolve pattern runs again, building a second list that does not
      // share storage with EntityModifiers.
      if (PhysicsModifiers.Length == 0) {
        result.PhysicsModifiers = default;
      } else {
        var list = frame.AllocateList<EntityRef>(result.PhysicsModifiers, PhysicsModifiers.Length);
        for (int i = 0; i < PhysicsModifiers.Length; ++i) {
          EntityRef tmp = default;
          PrototypeValidator.FindMapEntity(PhysicsModifiers[i], context, out tmp);
          list.Add(tmp);
        }
        result.PhysicsModifiers = list;
      }
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Materializes a list of GameEntityReference structs, each filled by its own prototype rather
  /// than resolved from a bare id.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(EntityReferencesHandler))]
  public sealed class EntityReferencesHandler_Prototype : ComponentPrototype<EntityReferencesHandler> {
    /// <summary>
    /// Must be non-null, and every element must be non-null too, since each element's Materialize
    /// is called directly.
    /// </summary>
    [DynamicCollectionAttribute]
    public GameEntityReference_Prototype[] Entities = new GameEntityReference_Prototype[0];
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      EntityReferencesHandler result = default;
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref EntityReferencesHandler result, in PrototypeMaterializationContext context) {
      if (Entities.Length == 0) {
        result.Entities = default;
      } else {
        // The list element type is GameEntityReference, and the list capacity equals the number of
        // prototype elements.
        var list = frame.AllocateList<Quantum.GameEntityReference>(result.Entities, Entities.Length);
        for (int i = 0; i < Entities.Length; ++i) {
          Quantum.GameEntityReference tmp = default;
          // Each element starts from a default value and is filled in place by its prototype
          // before being added, so entries keep array order.
          Entities[i].Materialize(frame, ref tmp, in context);
          list.Add(tmp);
        }
        result.Entities = list;
      }
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Struct prototype for an EnvironmentCollisionBox, materialized only by whichever prototype
  /// embeds one.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(EnvironmentCollisionBox))]
  public sealed class EnvironmentCollisionBox_Prototype : StructPrototype {
    public Int32 PresetID;
    public Quantum.QBoolean RootAsBottom;
    public Photon.Deterministic.FPVector2 CacheTop;
    public Photon.Deterministic.FPVector2 CacheBottom;
    public Photon.Deterministic.FPVector2 CacheLeft;
    public Photon.Deterministic.FPVector2 CacheRight;
    public Photon.Deterministic.FPVector2 Top;
    public Photon.Deterministic.FPVector2 Bottom;
    public Photon.Deterministic.FPVector2 Left;
    public Photon.Deterministic.FPVector2 Right;
    public RuntimeECBOffset_Prototype TopOffset;
    public RuntimeECBOffset_Prototype BottomOffset;
    public RuntimeECBOffset_Prototype LeftOffset;
    public RuntimeECBOffset_Prototype RightOffset;
    public Photon.Deterministic.FPVector2 PreviousGlobalCenter;
    /// <summary>
    /// Copies the vector points, preset id and flag, and materializes the four offset prototypes
    /// into their fields by ref.
    /// </summary>
    public void Materialize(Frame frame, ref EnvironmentCollisionBox result, in PrototypeMaterializationContext context) {
      result.Bottom = this.Bottom;
      // Each offset prototype must be non-null when this runs, since Materialize is called on it
      // directly.
      this.BottomOffset.Materialize(frame, ref result.@BottomOffset, in context);
      result.CacheBottom = this.CacheBottom;
      result.CacheLeft = this.CacheLeft;
      result.CacheRight = this.CacheRight;
      result.CacheTop = this.CacheTop;
      result.Left = this.Left;
      this.LeftOffset.Materialize(frame, ref result.@LeftOffset, in context);
      result.PresetID = this.PresetID;
      result.PreviousGlobalCenter = this.PreviousGlobalCenter;
      result.Right = this.Right;
      this.RightOffset.Materialize(frame, ref result.@RightOffset, in context);
      result.RootAsBottom = this.RootAsBottom;
      result.Top = this.Top;
      this.TopOffset.Materialize(frame, ref result.@TopOffset, in context);
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Copies the escape-room mode state, timers, course id and flags into the component, with no
  /// entity references to resolve.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(EscapeRoomGameModeManager))]
  public sealed class EscapeRoomGameModeManager_Prototype : ComponentPrototype<EscapeRoomGameModeManager> {
    public RaceState_Prototype CurrentState;
    public Photon.Deterministic.FP CurrentCountdown;
    public Photon.Deterministic.FP CurrentMatchTimer;
    /// <summary>
    /// QString64 is copied by value, so the component holds its own copy of the course id.
    /// </summary>
    public Quantum.QString64 CurrentCourseID;
    public Photon.Deterministic.FP RemainingTimerFrames;
    public Photon.Deterministic.FP TotalTimerFrames;
    public Quantum.QBoolean CourseCompleted;
    public Quantum.QBoolean HasDialogue;
    public Photon.Deterministic.FP InitialDelayFrames;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      EscapeRoomGameModeManager result = default;
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref EscapeRoomGameModeManager result, in PrototypeMaterializationContext context) {
      result.CourseCompleted = this.CourseCompleted;
      result.CurrentCountdown = this.CurrentCountdown;
      result.CurrentCourseID = this.CurrentCourseID;
      result.CurrentMatchTimer = this.CurrentMatchTimer;
      // The RaceState prototype is converted by explicit cast, so its values must match the
      // runtime enum.
      result.CurrentState = (RaceState)this.CurrentState;
      result.HasDialogue = this.HasDialogue;
      result.InitialDelayFrames = this.InitialDelayFrames;
      result.RemainingTimerFrames = this.RemainingTimerFrames;
      result.TotalTimerFrames = this.TotalTimerFrames;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Materializes a trigger that carries only a goal id string.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(EscapeRoomGoalTrigger))]
  public sealed class EscapeRoomGoalTrigger_Prototype : ComponentPrototype<EscapeRoomGoalTrigger> {
    public Quantum.QString64 GoalID;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      EscapeRoomGoalTrigger result = default;
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref EscapeRoomGoalTrigger result, in PrototypeMaterializationContext context) {
      result.GoalID = this.GoalID;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Struct prototype pairing a string id with a count; the count is copied even though it is
  /// hidden in the inspector.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(ExperienceEventData))]
  public sealed class ExperienceEventData_Prototype : StructPrototype {
    public Quantum.QString64 ID;
    [Quantum.Inspector.HideInInspectorAttribute]
    public Int32 Count;
    public void Materialize(Frame frame, ref ExperienceEventData result, in PrototypeMaterializationContext context) {
      result.Count = this.Count;
      result.ID = this.ID;
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Copies the frame-advance flag and its FP delta into the FrameByFrame component.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(FrameByFrame))]
  public sealed class FrameByFrame_Prototype : ComponentPrototype<FrameByFrame> {
    public Quantum.QBoolean AdvancingFrame;
    public Photon.Deterministic.FP AdvanceFrameDelta;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      FrameByFrame result = default;
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref FrameByFrame result, in PrototypeMaterializationContext context) {
      result.AdvanceFrameDelta = this.AdvanceFrameDelta;
      result.AdvancingFrame = this.AdvancingFrame;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  
}
namespace Quantum.Prototypes {
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Runtime.InteropServices;
  using Quantum.Core;
  using Quantum.Profiling;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using Quantum.Inspector;
  
  /// <summary>
  /// Materializes a tongue component with two resolved entity references and copies its direction
  /// vector and FP counters.
  /// </summary>
  [Serializable]
  [PrototypeAttribute(typeof(FrogmanBossTongue))]
  public sealed class FrogmanBossTongue_Prototype : ComponentPrototype<FrogmanBossTongue> {
    public Quantum.MapEntityId Entity;
    public Quantum.QBoolean Hooked;
    public Photon.Deterministic.FPVector2 LastDirection;
    public Quantum.MapEntityId TargetEntity;
    public Photon.Deterministic.FP FramesWithoutTarget;
    public Photon.Deterministic.FP PullFramesCountdown;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      FrogmanBossTongue result = default;
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Entity and TargetEntity are resolved separately through the same context, so each may map to
    /// a different runtime entity.
    /// </summary>
    public void Materialize(Frame frame, ref FrogmanBossTongue result, in PrototypeMaterializationContext context) {
      PrototypeValidator.FindMapEntity(this.Entity, context, out result.@Entity);
      result.FramesWithoutTarget = this.FramesWithoutTarget;
      result.Hooked = this.Hooked;
      result.LastDirection = this.LastDirection;
      result.PullFramesCountdown = this.PullFramesCountdown;
      PrototypeValidator.FindMapEntity(this.TargetEntity, context, out result.@TargetEntity);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
  
}
