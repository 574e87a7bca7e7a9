/*
 * Prototype classes hold editor-set values for simulation components and structs, and copy them
 * into the runtime structs when an entity is built. For each component prototype, AddToEntity
 * creates a fresh component value, lets Materialize fill it from the prototype's fields, and
 * stores it on the entity with Set, while Dispatch passes the prototype to a visitor. Map entity
 * ids are resolved to entity references through the materialization context, and nested prototypes
 * materialize into their matching fields. Array fields become frame-allocated lists or a hash set,
 * or stay default when empty. Struct prototypes only offer Materialize, for use by an enclosing
 * prototype.
 */
#pragma warning disable 0109
#pragma warning disable 1591

using System;
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using Quantum;

namespace Quantum.Prototypes {
  /// <summary>
  /// Carries two corner points and a trigger flag onto the Blastzone component; the corners are
  /// copied as given, with no check that TopLeft actually lies above and left of BottomRight.
  /// </summary>
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.Blastzone))]
  public sealed class Blastzone_Prototype : ComponentPrototype<Quantum.Blastzone> {
    public FPVector2 TopLeft;
    public FPVector2 BottomRight;
    /// <summary>
    /// Hidden from the inspector but still copied by Materialize, so any value saved in the
    /// prototype reaches the component.
    /// </summary>
    [HideInInspector]
    public QBoolean TriggerEnabled;
    /// <summary>
    /// Casts the frame to Frame, so it needs a Frame instance; returns true only when Set reports
    /// ComponentAdded, so any other SetResult, such as one for an entity that already has the
    /// component, gives false.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.Blastzone();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Every field here is a plain copy with no dependency on another, so the order of the
    /// assignments does not matter.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.Blastzone result, in PrototypeMaterializationContext context) {
      result.BottomRight = this.BottomRight;
      result.TopLeft = this.TopLeft;
      result.TriggerEnabled = this.TriggerEnabled;
    }
    /// <summary>
    /// Double dispatch: the cast to ComponentPrototypeVisitor lets the Visit overload for this
    /// exact prototype type be chosen; a visitor of any other type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.BlastzoneTrigger))]
  public sealed class BlastzoneTrigger_Prototype : ComponentPrototype<Quantum.BlastzoneTrigger> {
    /// <summary>
    /// Scene-level id of a map entity, not a runtime reference; it only becomes an EntityRef during
    /// Materialize.
    /// </summary>
    public MapEntityId RespawnPoint;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.BlastzoneTrigger();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.BlastzoneTrigger result, in PrototypeMaterializationContext context) {
      // FindMapEntity resolves the id through the materialization context and writes the resulting
      // EntityRef straight into the component's field through the out parameter.
      PrototypeValidator.FindMapEntity(this.RespawnPoint, in context, out result.RespawnPoint);
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.BossFightGameModeManager))]
  public sealed class BossFightGameModeManager_Prototype : ComponentPrototype<Quantum.BossFightGameModeManager> {
    /// <summary>
    /// Prototype form of the fight state; Materialize turns it into the runtime BossFightState with
    /// an explicit cast.
    /// </summary>
    public BossFightState_Prototype CurrentState;
    public FP CurrentCountdown;
    public FP CurrentMatchTimer;
    public QBoolean IsDialogue;
    public QBoolean HasDialogue;
    public QBoolean StartedTimer;
    /// <summary>
    /// Stamina value copied as is; nothing in this prototype relates it to any other field.
    /// </summary>
    public FP PlayerStaminaBeforeHit;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.BossFightGameModeManager();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.BossFightGameModeManager result, in PrototypeMaterializationContext context) {
      result.CurrentCountdown = this.CurrentCountdown;
      result.CurrentMatchTimer = this.CurrentMatchTimer;
      // Relies on an explicit conversion from BossFightState_Prototype to BossFightState, so a
      // change to either type must keep that conversion available.
      result.CurrentState = (Quantum.BossFightState)this.CurrentState;
      result.HasDialogue = this.HasDialogue;
      result.IsDialogue = this.IsDialogue;
      result.PlayerStaminaBeforeHit = this.PlayerStaminaBeforeHit;
      result.StartedTimer = this.StartedTimer;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.BreakableGlass))]
  public sealed class BreakableGlass_Prototype : ComponentPrototype<Quantum.BreakableGlass> {
    public FP VelocityToBreak;
    public QBoolean IsRestorable;
    /// <summary>
    /// Frame count copied unchanged; nothing here rejects zero or negative values.
    /// </summary>
    public Int32 FramesToRestore;
    /// <summary>
    /// Fixed-capacity Quantum string, copied by value into the component.
    /// </summary>
    public QString64 GoalOnBreak;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.BreakableGlass();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.BreakableGlass result, in PrototypeMaterializationContext context) {
      result.FramesToRestore = this.FramesToRestore;
      result.GoalOnBreak = this.GoalOnBreak;
      result.IsRestorable = this.IsRestorable;
      result.VelocityToBreak = this.VelocityToBreak;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Struct prototype with no AddToEntity or Dispatch; an enclosing prototype calls Materialize to
  /// fill a ButtonTimersContainer it already owns.
  /// </summary>
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.ButtonTimersContainer))]
  public sealed class ButtonTimersContainer_Prototype : StructPrototype {
    /// <summary>
    /// ArrayLength ties the array to six slots, matching the fixed buffer in the runtime struct
    /// that Materialize writes into by index.
    /// </summary>
    [ArrayLength(6)]
    public InputTimer_Prototype[] InputButtonTimers = new InputTimer_Prototype[6];
    [ArrayLength(4)]
    public InputTimer_Prototype[] InputDirectionTimers = new InputTimer_Prototype[4];
    /// <summary>
    /// Marked unsafe because GetPointer returns a raw pointer to slot i of the fixed buffer;
    /// dereferencing it and passing it by ref lets the nested prototype fill that slot in place.
    /// </summary>
    public unsafe void Materialize(Frame frame, ref ButtonTimersContainer result, in PrototypeMaterializationContext context) {
      for (Int32 i = 0; i < InputButtonTimers.Length; ++i) {
        // The null-conditional skips empty entries, leaving that slot of result untouched; on a
        // freshly created struct this means the slot keeps its default timer.
        InputButtonTimers[i]?.Materialize(frame, ref *result.InputButtonTimers.GetPointer(i), in context);
      }
      // Same in-place pattern for the four direction timers, each slot filled by its own nested
      // prototype.
      for (Int32 i = 0; i < InputDirectionTimers.Length; ++i) {
        InputDirectionTimers[i]?.Materialize(frame, ref *result.InputDirectionTimers.GetPointer(i), in context);
      }
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.CameraManager))]
  public sealed class CameraManager_Prototype : ComponentPrototype<Quantum.CameraManager> {
    /// <summary>
    /// Resolved to an EntityRef during Materialize, like every MapEntityId field in these
    /// prototypes.
    /// </summary>
    public MapEntityId Entity;
    public QBoolean Active;
    public QBoolean ExcludeAsVisibilitySource;
    public AssetRefCameraManagerData CameraManagerData;
    public AssetRefGlobalCameraSettingsData GlobalSettingsData;
    /// <summary>
    /// The rect, zoom and look-ahead are hidden from the inspector yet still materialized, so any
    /// saved values become the camera's starting state.
    /// </summary>
    [HideInInspector]
    public SimpleAABB_Prototype CameraRect;
    [HideInInspector]
    public FP Zoom;
    [HideInInspector]
    public FPVector2 LookAhead;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.CameraManager();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.CameraManager result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      result.CameraManagerData = this.CameraManagerData;
      // Delegates to the nested AABB prototype, which writes into result.CameraRect by ref instead
      // of returning a copy.
      this.CameraRect.Materialize(frame, ref result.CameraRect, in context);
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      result.ExcludeAsVisibilitySource = this.ExcludeAsVisibilitySource;
      result.GlobalSettingsData = this.GlobalSettingsData;
      result.LookAhead = this.LookAhead;
      result.Zoom = this.Zoom;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.CameraTarget))]
  public sealed class CameraTarget_Prototype : ComponentPrototype<Quantum.CameraTarget> {
    public QBoolean Active;
    public QBoolean Visible;
    public MapEntityId Entity;
    public SimpleAABB_Prototype BaseFocusRect;
    [HideInInspector]
    public SimpleAABB_Prototype FocusRect;
    [HideInInspector]
    public FP Scale;
    public QBoolean InterpolatePosition;
    public FP VerticalOffset;
    public FP ForwardDistance;
    public FP ForwardInterpolationSpeed;
    /// <summary>
    /// DynamicCollection marks a variable-length array; it starts as an empty array rather than
    /// null, so Materialize can read Length without a null check.
    /// </summary>
    [DynamicCollection]
    public Int32[] ViewerIndexes = new Int32[0];
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.CameraTarget();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.CameraTarget result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      this.BaseFocusRect.Materialize(frame, ref result.BaseFocusRect, in context);
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      // FocusRect is materialized the same way as BaseFocusRect, so the two start independent and
      // any saved hidden value is kept.
      this.FocusRect.Materialize(frame, ref result.FocusRect, in context);
      result.ForwardDistance = this.ForwardDistance;
      result.ForwardInterpolationSpeed = this.ForwardInterpolationSpeed;
      result.InterpolatePosition = this.InterpolatePosition;
      result.Scale = this.Scale;
      result.VerticalOffset = this.VerticalOffset;
      // An empty array leaves the list pointer at default, so no frame memory is allocated and
      // code reading the component must treat a default pointer as having no list.
      if (ViewerIndexes.Length == 0) {
        result.ViewerIndexes = default;
      } else {
        // AllocateList reserves frame memory with capacity equal to the array length, for example
        // three viewer indexes give capacity 3, and outputs a pointer that is stored on the
        // component at once.
        var list = frame.AllocateList(out Quantum.Collections.QListPtr<Int32> __ViewerIndexes, ViewerIndexes.Length); result.ViewerIndexes = __ViewerIndexes;
        for (int i = 0; i < ViewerIndexes.Length; ++i) {
          // The element starts at default and is overwritten from the array, keeping the same
          // per-element shape used where ids need resolving.
          var element = (Int32)default;
          element = this.ViewerIndexes[i];
          // Appended in array order, so list position i holds ViewerIndexes[i].
          list.Add(element);
        }
        result.ViewerIndexes = list;
      }
      result.Visible = this.Visible;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.CampaignBoss))]
  public sealed class CampaignBoss_Prototype : ComponentPrototype<Quantum.CampaignBoss> {
    /// <summary>
    /// Fixed-capacity string identifying the boss, copied by value.
    /// </summary>
    public QString64 BossID;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.CampaignBoss();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.CampaignBoss result, in PrototypeMaterializationContext context) {
      result.BossID = this.BossID;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.CampaignRaceGameModeManager))]
  public sealed class CampaignRaceGameModeManager_Prototype : ComponentPrototype<Quantum.CampaignRaceGameModeManager> {
    public QBoolean MatchCompleted;
    public QBoolean HasDialogue;
    public QBoolean StartedTimer;
    /// <summary>
    /// Timer value copied unchanged; nothing here enforces a range on it.
    /// </summary>
    public FP CurrentMatchTimer;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.CampaignRaceGameModeManager();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.CampaignRaceGameModeManager result, in PrototypeMaterializationContext context) {
      result.CurrentMatchTimer = this.CurrentMatchTimer;
      result.HasDialogue = this.HasDialogue;
      result.MatchCompleted = this.MatchCompleted;
      result.StartedTimer = this.StartedTimer;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.Checkpoint))]
  public sealed class Checkpoint_Prototype : ComponentPrototype<Quantum.Checkpoint> {
    public QBoolean Active;
    public QBoolean StartPoint;
    public FP DistanceToFinish;
    /// <summary>
    /// Resolved to an EntityRef through the context during Materialize.
    /// </summary>
    public MapEntityId RespawnPoint;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.Checkpoint();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.Checkpoint result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      result.DistanceToFinish = this.DistanceToFinish;
      PrototypeValidator.FindMapEntity(this.RespawnPoint, in context, out result.RespawnPoint);
      result.StartPoint = this.StartPoint;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.CheckpointManager))]
  public sealed class CheckpointManager_Prototype : ComponentPrototype<Quantum.CheckpointManager> {
    /// <summary>
    /// Ordered ids of checkpoint entities; each one is resolved to an EntityRef while the list is
    /// built.
    /// </summary>
    [DynamicCollection]
    public MapEntityId[] CheckpointList = new MapEntityId[0];
    /// <summary>
    /// Hidden ranking and tracking fields are still materialized, so any saved values become the
    /// manager's starting state.
    /// </summary>
    [HideInInspector]
    [DynamicCollection]
    public MapEntityId[] Ranking = new MapEntityId[0];
    [HideInInspector]
    public MapEntityId CurrentWinningPlayer;
    [HideInInspector]
    public FP TotalLapDistance;
    [HideInInspector]
    public MapEntityId LastRespawnPoint;
    [HideInInspector]
    public Int32 LastSpawnDirection;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.CheckpointManager();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.CheckpointManager result, in PrototypeMaterializationContext context) {
      // Empty arrays leave the list pointer at default with no allocation, matching the
      // ViewerIndexes handling in CameraTarget.
      if (CheckpointList.Length == 0) {
        result.CheckpointList = default;
      } else {
        var list = frame.AllocateList(out Quantum.Collections.QListPtr<EntityRef> __CheckpointList, CheckpointList.Length); result.CheckpointList = __CheckpointList;
        for (int i = 0; i < CheckpointList.Length; ++i) {
          var element = (EntityRef)default;
          // Each map entity id is resolved before it is added, so the list keeps the prototype
          // order; ids A, B, C end up as refs in slots 0, 1 and 2.
          PrototypeValidator.FindMapEntity(this.CheckpointList[i], in context, out element);
          list.Add(element);
        }
        result.CheckpointList = list;
      }
      // Single references are resolved directly into the component's fields through out.
      PrototypeValidator.FindMapEntity(this.CurrentWinningPlayer, in context, out result.CurrentWinningPlayer);
      PrototypeValidator.FindMapEntity(this.LastRespawnPoint, in context, out result.LastRespawnPoint);
      result.LastSpawnDirection = this.LastSpawnDirection;
      // Built exactly like CheckpointList, with its own allocation sized to the ranking array.
      if (Ranking.Length == 0) {
        result.Ranking = default;
      } else {
        var list = frame.AllocateList(out Quantum.Collections.QListPtr<EntityRef> __Ranking, Ranking.Length); result.Ranking = __Ranking;
        for (int i = 0; i < Ranking.Length; ++i) {
          var element = (EntityRef)default;
          // Ranking ids are resolved the same way, so a ranking entry points to the same runtime
          // entity as the matching checkpoint-list entry whenever both hold the same id.
          PrototypeValidator.FindMapEntity(this.Ranking[i], in context, out element);
          list.Add(element);
        }
        result.Ranking = list;
      }
      result.TotalLapDistance = this.TotalLapDistance;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  /// <summary>
  /// Struct prototype used from an enclosing prototype; it resolves an entity id and copies a
  /// hidden starting position.
  /// </summary>
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.ChildEntity))]
  public sealed class ChildEntity_Prototype : StructPrototype {
    public MapEntityId Entity;
    [HideInInspector]
    public FPVector2 InitialPosition;
    public void Materialize(Frame frame, ref Quantum.ChildEntity result, in PrototypeMaterializationContext context) {
      // Resolves the child's map entity id into result.Entity through the materialization context.
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      result.InitialPosition = this.InitialPosition;
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.CollectorCharacter))]
  public sealed class CollectorCharacter_Prototype : ComponentPrototype<Quantum.CollectorCharacter> {
    /// <summary>
    /// Resolved to an EntityRef during Materialize; Score is copied alongside it unchanged.
    /// </summary>
    public MapEntityId Entity;
    public Int32 Score;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.CollectorCharacter();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.CollectorCharacter result, in PrototypeMaterializationContext context) {
      PrototypeValidator.FindMapEntity(this.Entity, in context, out result.Entity);
      result.Score = this.Score;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.CollectorTreasure))]
  public sealed class CollectorTreasure_Prototype : ComponentPrototype<Quantum.CollectorTreasure> {
    /// <summary>
    /// Plain integer copied unchanged; nothing here rejects zero or negative values.
    /// </summary>
    public Int32 Value;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.CollectorTreasure();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.CollectorTreasure result, in PrototypeMaterializationContext context) {
      result.Value = this.Value;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.CollectorsGameModeManager))]
  public sealed class CollectorsGameModeManager_Prototype : ComponentPrototype<Quantum.CollectorsGameModeManager> {
    public QBoolean MatchFinished;
    public FP RemainingMatchTime;
    public FP NextTreasureSpawnTimer;
    /// <summary>
    /// Editor array that Materialize turns into a frame-allocated hash set rather than a list.
    /// </summary>
    [DynamicCollection]
    public Int32[] SpawnAreasUsed = new Int32[0];
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.CollectorsGameModeManager();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.CollectorsGameModeManager result, in PrototypeMaterializationContext context) {
      result.MatchFinished = this.MatchFinished;
      result.NextTreasureSpawnTimer = this.NextTreasureSpawnTimer;
      result.RemainingMatchTime = this.RemainingMatchTime;
      // An empty array leaves the set pointer at default, so no set is allocated until some code
      // creates one.
      if (SpawnAreasUsed.Length == 0) {
        result.SpawnAreasUsed = default;
      } else {
        // The set is allocated with capacity equal to the array length; duplicates collapse, so 1,
        // 3, 3 gives the set {1, 3} while capacity stays 3.
        var list = frame.AllocateHashSet(out Quantum.Collections.QHashSetPtr<int> __SpawnAreasUsed, SpawnAreasUsed.Length); result.SpawnAreasUsed = __SpawnAreasUsed;
        for (int i = 0; i < SpawnAreasUsed.Length; ++i) {
          var element = (Int32)default;
          element = this.SpawnAreasUsed[i];
          // Adding to a hash set drops order, so position in the prototype array carries no
          // meaning once materialized.
          list.Add(element);
        }
        result.SpawnAreasUsed = list;
      }
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
namespace Quantum.Prototypes {
  [Serializable()]
  [PrototypeAttribute(typeof(Quantum.CollectorsTreasureSpawnArea))]
  public sealed class CollectorsTreasureSpawnArea_Prototype : ComponentPrototype<Quantum.CollectorsTreasureSpawnArea> {
    /// <summary>
    /// Corner points copied as given, with no check that they form a valid rectangle.
    /// </summary>
    public FPVector2 TopLeft;
    public FPVector2 BottomRight;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var c = new Quantum.CollectorsTreasureSpawnArea();
      Materialize((Frame)f, ref c, in context);
      return f.Set(entity, c) == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Two independent copies, so the assignment order does not matter.
    /// </summary>
    public void Materialize(Frame frame, ref Quantum.CollectorsTreasureSpawnArea result, in PrototypeMaterializationContext context) {
      result.BottomRight = this.BottomRight;
      result.TopLeft = this.TopLeft;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
