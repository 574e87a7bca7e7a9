/*
 * Each class holds serializable, inspector-editable field values for one Quantum struct or
 * component and copies them into a live instance on a frame. Component prototypes follow one path:
 * AddToEntity starts from a default component, fills it through Materialize, stores it with
 * Frame.Set and reports whether that call added a new component. Struct prototypes only offer
 * Materialize, which owning prototypes call when filling nested fields or the elements of frame
 * lists and dictionaries. Map entity ids are turned into EntityRef values through
 * PrototypeValidator.FindMapEntity and the materialization context, and Dispatch hands the
 * prototype to the matching visitor overload.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Quantum;
#pragma warning disable 1591
namespace Quantum {
  namespace Prototypes {
    /// <summary>
    /// Struct prototype with no AddToEntity, so it only takes effect when another prototype or
    /// caller invokes its Materialize on a target InputTimer.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.InputTimer))]
    public sealed class InputTimer_Prototype : StructPrototype {
      public Int32 FramesSinceButtonPress;
      public Int32 FramesSinceButtonRelease;
      
      /// <summary>
      /// Copies both frame counters verbatim; the frame and context arguments are not read, so the
      /// result depends only on this prototype's two fields.
      /// </summary>
      public void Materialize(Frame frame, ref InputTimer result, in PrototypeMaterializationContext context) {
        result.FramesSinceButtonPress = this.FramesSinceButtonPress;
        result.FramesSinceButtonRelease = this.FramesSinceButtonRelease;
      }
    }
    /// <summary>
    /// Struct prototype for InputValue; like InputTimer_Prototype it is filled only through
    /// Materialize, never added to an entity on its own.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.InputValue))]
    public sealed class InputValue_Prototype : StructPrototype {
      /// <summary>
      /// Both flag fields are assigned directly in Materialize without a nested Materialize call,
      /// unlike the element prototypes that the list-building components materialize one by one.
      /// </summary>
      public global::Quantum.Prototypes.InputFlag_Prototype InputFlag;
      public global::Quantum.Prototypes.InputFlag_Prototype IgnoreFlag;
      /// <summary>
      /// Stick axes are fixed-point FP values, and each has a separate QBoolean companion that
      /// Materialize copies independently of the axis value.
      /// </summary>
      public Photon.Deterministic.FP LeftStickX;
      public Quantum.QBoolean LeftStickXSpent;
      public Photon.Deterministic.FP LeftStickY;
      public Quantum.QBoolean LeftStickYSpent;
      
      /// <summary>
      /// Every assignment is a plain copy into a separate field, so the order of these lines has no
      /// effect on the result.
      /// </summary>
      public void Materialize(Frame frame, ref InputValue result, in PrototypeMaterializationContext context) {
        result.IgnoreFlag = this.IgnoreFlag;
        result.InputFlag = this.InputFlag;
        result.LeftStickX = this.LeftStickX;
        result.LeftStickXSpent = this.LeftStickXSpent;
        result.LeftStickY = this.LeftStickY;
        result.LeftStickYSpent = this.LeftStickYSpent;
      }
    }
    /// <summary>
    /// Component prototype whose entity reference must be resolved against the context, not copied.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.ItemAutoTrigger))]
    public sealed class ItemAutoTrigger_Prototype : ComponentPrototype<global::Quantum.ItemAutoTrigger> {
      /// <summary>
      /// Hidden from the inspector; it still goes through FindMapEntity in Materialize, so whatever
      /// map id is stored here is resolved into result.Entity.
      /// </summary>
      [Quantum.Inspector.HideInInspectorAttribute()]
      public Quantum.MapEntityId Entity;
      public Quantum.QString64 ItemToUse;
      /// <summary>
      /// The interval is an Int32 while the remaining-frames counter below is FP; Materialize
      /// copies each as-is and does no conversion or derivation between them.
      /// </summary>
      public Int32 UseFramesInterval;
      [Quantum.Inspector.HideInInspectorAttribute()]
      public Photon.Deterministic.FP RemainingFramesToUseItem;
      
      /// <summary>
      /// The component begins as default, so any field Materialize leaves unset stays zero. The
      /// frame is cast to Quantum.Frame, which throws if a different FrameBase is passed. The
      /// method returns true only when Set reports ComponentAdded; any other SetResult gives false.
      /// </summary>
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        ItemAutoTrigger component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<ItemAutoTrigger>(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// The out parameter of FindMapEntity writes the resolved EntityRef straight into
      /// result.Entity, so no temporary is needed; the remaining fields are plain copies.
      /// </summary>
      public void Materialize(Frame frame, ref global::Quantum.ItemAutoTrigger result, in PrototypeMaterializationContext context) {
        PrototypeValidator.FindMapEntity(this.Entity, context, out result.Entity);
        result.ItemToUse = this.ItemToUse;
        result.RemainingFramesToUseItem = this.RemainingFramesToUseItem;
        result.UseFramesInterval = this.UseFramesInterval;
      }
      /// <summary>
      /// The cast to ComponentPrototypeVisitor throws InvalidCastException if a visitor of another
      /// ComponentPrototypeVisitorBase subtype is passed; the same holds for every Dispatch in this
      /// file.
      /// </summary>
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Single-field component prototype; its Materialize copies the fixed-size string and touches
    /// nothing else.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.ItemBox))]
    public sealed class ItemBox_Prototype : ComponentPrototype<global::Quantum.ItemBox> {
      /// <summary>
      /// QString64 is a fixed-capacity string value type, so assignment copies its contents into
      /// the component.
      /// </summary>
      public Quantum.QString64 ForcedItem;
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        ItemBox component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<ItemBox>(entity, component) == SetResult.ComponentAdded;
      }
      public void Materialize(Frame frame, ref global::Quantum.ItemBox result, in PrototypeMaterializationContext context) {
        result.ForcedItem = this.ForcedItem;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Most fields are hidden from the inspector, yet Materialize copies every one of them, so
    /// values stored in hidden fields still reach the live Jump component.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.Jump))]
    public sealed class Jump_Prototype : ComponentPrototype<global::Quantum.Jump> {
      public Quantum.MapEntityId Entity;
      /// <summary>
      /// Asset reference copied as a reference; the settings asset itself is not loaded or checked
      /// here.
      /// </summary>
      public Quantum.AssetRefJumpSettingsData JumpData;
      [Quantum.Inspector.HideInInspectorAttribute()]
      public Int32 JumpAnticipationFrames;
      [Quantum.Inspector.HideInInspectorAttribute()]
      public Quantum.QBoolean DoShortJump;
      [Quantum.Inspector.HideInInspectorAttribute()]
      public global::Quantum.Prototypes.JumpType_Prototype ActiveJump;
      [Quantum.Inspector.HideInInspectorAttribute()]
      public Photon.Deterministic.FP JumpImpulseFrames;
      [Quantum.Inspector.HideInInspectorAttribute()]
      public Photon.Deterministic.FPVector2 JumpImpulseVelocity;
      [Quantum.Inspector.HideInInspectorAttribute()]
      public Photon.Deterministic.FPVector2 ReferenceLeftStick;
      [Quantum.Inspector.HideInInspectorAttribute()]
      public Quantum.QBoolean OnWallSlide;
      [Quantum.Inspector.HideInInspectorAttribute()]
      public Quantum.QBoolean TouchingFrontWall;
      [Quantum.Inspector.HideInInspectorAttribute()]
      public Quantum.QBoolean TouchingBackWall;
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        Jump component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<Jump>(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// Entity is the only field resolved through the context; the other ten assignments are
      /// direct copies, so the order of these lines does not matter.
      /// </summary>
      public void Materialize(Frame frame, ref global::Quantum.Jump result, in PrototypeMaterializationContext context) {
        result.ActiveJump = this.ActiveJump;
        result.DoShortJump = this.DoShortJump;
        PrototypeValidator.FindMapEntity(this.Entity, context, out result.Entity);
        result.JumpAnticipationFrames = this.JumpAnticipationFrames;
        result.JumpData = this.JumpData;
        result.JumpImpulseFrames = this.JumpImpulseFrames;
        result.JumpImpulseVelocity = this.JumpImpulseVelocity;
        result.OnWallSlide = this.OnWallSlide;
        result.ReferenceLeftStick = this.ReferenceLeftStick;
        result.TouchingBackWall = this.TouchingBackWall;
        result.TouchingFrontWall = this.TouchingFrontWall;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Two-field component prototype; both values are copied without checks, so a body can be added
    /// inactive with a nonzero velocity.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.KinematicBody))]
    public sealed class KinematicBody_Prototype : ComponentPrototype<global::Quantum.KinematicBody> {
      public Quantum.QBoolean Active;
      public Photon.Deterministic.FPVector2 Velocity;
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        KinematicBody component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<KinematicBody>(entity, component) == SetResult.ComponentAdded;
      }
      public void Materialize(Frame frame, ref global::Quantum.KinematicBody result, in PrototypeMaterializationContext context) {
        result.Active = this.Active;
        result.Velocity = this.Velocity;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// The initial rotation is an FP value and the direction is assigned directly in Materialize
    /// without any conversion.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.Laser))]
    public sealed class Laser_Prototype : ComponentPrototype<global::Quantum.Laser> {
      public Photon.Deterministic.FP InitialRotation;
      public global::Quantum.Prototypes.LaserDirection_Prototype RotationDirection;
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        Laser component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<Laser>(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// Plain copies; frame and context are not read.
      /// </summary>
      public void Materialize(Frame frame, ref global::Quantum.Laser result, in PrototypeMaterializationContext context) {
        result.InitialRotation = this.InitialRotation;
        result.RotationDirection = this.RotationDirection;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Component prototype whose only field becomes a frame-allocated list.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.LayoutManager))]
    public sealed class LayoutManager_Prototype : ComponentPrototype<global::Quantum.LayoutManager> {
      /// <summary>
      /// Starts as an empty array so the Length check in Materialize has an array to read unless
      /// the field is replaced with null.
      /// </summary>
      [Quantum.Inspector.DynamicCollectionAttribute()]
      public StageEntity_Prototype[] StageEntities = new StageEntity_Prototype[0];
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        LayoutManager component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<LayoutManager>(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// An empty array yields a default list handle and no allocation. Otherwise a list sized to
      /// the array length is allocated on the frame and each element prototype is materialized into
      /// a fresh StageEntity and appended in array order. For example, three entries give a list of
      /// capacity 3 holding three items in the same order.
      /// </summary>
      public void Materialize(Frame frame, ref global::Quantum.LayoutManager result, in PrototypeMaterializationContext context) {
        if (this.StageEntities.Length == 0) {
          result.StageEntities = default;
        } else {
          // The existing result.StageEntities value is passed to AllocateList together with the
          // capacity; when reached from AddToEntity that value is the default of a freshly created
          // component.
          var list = frame.AllocateList<global::Quantum.StageEntity>(result.StageEntities, this.StageEntities.Length);
          for (int i = 0; i < this.StageEntities.Length; ++i) {
            // Each element starts from default so no values carry over from the previous iteration
            // into the nested Materialize.
            global::Quantum.StageEntity item = default;
            this.StageEntities[i].Materialize(frame, ref item, context);
            list.Add(item);
          }
          result.StageEntities = list;
        }
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Timer state is copied straight across; the time value is FP, not a frame count.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.MatchTimer))]
    public sealed class MatchTimer_Prototype : ComponentPrototype<global::Quantum.MatchTimer> {
      public Quantum.QBoolean Active;
      public Photon.Deterministic.FP CurrentTime;
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        MatchTimer component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<MatchTimer>(entity, component) == SetResult.ComponentAdded;
      }
      public void Materialize(Frame frame, ref global::Quantum.MatchTimer result, in PrototypeMaterializationContext context) {
        result.Active = this.Active;
        result.CurrentTime = this.CurrentTime;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Same list-then-scalars pattern as LayoutManager_Prototype, with goal entries materialized
    /// into a frame list.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.MechanicTutorialGameModeManager))]
    public sealed class MechanicTutorialGameModeManager_Prototype : ComponentPrototype<global::Quantum.MechanicTutorialGameModeManager> {
      /// <summary>
      /// Empty by default; an empty array leaves result.Goals as the default handle.
      /// </summary>
      [Quantum.Inspector.DynamicCollectionAttribute()]
      public RuntimeMechanicTutorialGoal_Prototype[] Goals = new RuntimeMechanicTutorialGoal_Prototype[0];
      public Int32 SectionIndex;
      public Photon.Deterministic.FP RemainingTimerFrames;
      public Photon.Deterministic.FP TotalTimerFrames;
      public Quantum.QBoolean SectionCompleted;
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        MechanicTutorialGameModeManager component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<MechanicTutorialGameModeManager>(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// Goals are materialized first, one RuntimeMechanicTutorialGoal per entry in array order;
      /// the four scalar fields are then copied and are not checked against the goal list, so
      /// SectionIndex may be any Int32.
      /// </summary>
      public void Materialize(Frame frame, ref global::Quantum.MechanicTutorialGameModeManager result, in PrototypeMaterializationContext context) {
        if (this.Goals.Length == 0) {
          result.Goals = default;
        } else {
          var list = frame.AllocateList<global::Quantum.RuntimeMechanicTutorialGoal>(result.Goals, this.Goals.Length);
          for (int i = 0; i < this.Goals.Length; ++i) {
            global::Quantum.RuntimeMechanicTutorialGoal item = default;
            this.Goals[i].Materialize(frame, ref item, context);
            list.Add(item);
          }
          result.Goals = list;
        }
        result.RemainingTimerFrames = this.RemainingTimerFrames;
        result.SectionCompleted = this.SectionCompleted;
        result.SectionIndex = this.SectionIndex;
        result.TotalTimerFrames = this.TotalTimerFrames;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Holds goal thresholds and state names; Materialize copies all eight fields and does no
    /// comparison, so thresholds are only applied by whatever code reads the component later.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.MechanicTutorialGoalTrigger))]
    public sealed class MechanicTutorialGoalTrigger_Prototype : ComponentPrototype<global::Quantum.MechanicTutorialGoalTrigger> {
      public Quantum.QString64 GoalID;
      public Photon.Deterministic.FP RequiredHorizontalVelocity;
      /// <summary>
      /// Each absolute flag sits next to its velocity threshold but is copied independently of it.
      /// </summary>
      public Quantum.QBoolean UseAbsoluteHorizontal;
      public Photon.Deterministic.FP RequiredVerticalVelocity;
      public Quantum.QBoolean UseAbsoluteVertical;
      public Photon.Deterministic.FP RequiredTotalVelocity;
      public Quantum.QString64 RequiredState;
      public Quantum.QString64 RequiredPreviousState;
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        MechanicTutorialGoalTrigger component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<MechanicTutorialGoalTrigger>(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// Straight copies of FP, QBoolean and QString64 values; the two state names keep their
      /// fixed-size string contents.
      /// </summary>
      public void Materialize(Frame frame, ref global::Quantum.MechanicTutorialGoalTrigger result, in PrototypeMaterializationContext context) {
        result.GoalID = this.GoalID;
        result.RequiredHorizontalVelocity = this.RequiredHorizontalVelocity;
        result.RequiredPreviousState = this.RequiredPreviousState;
        result.RequiredState = this.RequiredState;
        result.RequiredTotalVelocity = this.RequiredTotalVelocity;
        result.RequiredVerticalVelocity = this.RequiredVerticalVelocity;
        result.UseAbsoluteHorizontal = this.UseAbsoluteHorizontal;
        result.UseAbsoluteVertical = this.UseAbsoluteVertical;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Three-field component prototype; the two teleport flags are separate fields copied
    /// independently.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.Movable))]
    public sealed class Movable_Prototype : ComponentPrototype<global::Quantum.Movable> {
      public Photon.Deterministic.FPVector2 PreviousPosition;
      public Quantum.QBoolean Teleported;
      public Quantum.QBoolean TeleportedFlag;
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        Movable component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<Movable>(entity, component) == SetResult.ComponentAdded;
      }
      public void Materialize(Frame frame, ref global::Quantum.Movable result, in PrototypeMaterializationContext context) {
        result.PreviousPosition = this.PreviousPosition;
        result.Teleported = this.Teleported;
        result.TeleportedFlag = this.TeleportedFlag;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Struct prototype filled through Materialize only, as the value part of MovesetLimiter
    /// dictionary entries.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.MoveLimit))]
    public sealed class MoveLimit_Prototype : StructPrototype {
      /// <summary>
      /// Hidden, and copied as-is rather than derived from MaxUses: with MaxUses 3 and
      /// UsesAvailable 0 the materialized MoveLimit still starts with 0 uses available.
      /// </summary>
      [Quantum.Inspector.HideInInspectorAttribute()]
      public Int32 UsesAvailable;
      public Int32 MaxUses;
      public Quantum.QBoolean SpendGrounded;
      public Quantum.QBoolean SpendInAir;
      public Quantum.QBoolean ResetOnHurt;
      
      /// <summary>
      /// Five independent copies; no range check ties UsesAvailable to MaxUses.
      /// </summary>
      public void Materialize(Frame frame, ref MoveLimit result, in PrototypeMaterializationContext context) {
        result.MaxUses = this.MaxUses;
        result.ResetOnHurt = this.ResetOnHurt;
        result.SpendGrounded = this.SpendGrounded;
        result.SpendInAir = this.SpendInAir;
        result.UsesAvailable = this.UsesAvailable;
      }
    }
    /// <summary>
    /// The only component prototype here that builds a frame dictionary, keyed by Int32 with
    /// MoveLimit values.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.MovesetLimiter))]
    public sealed class MovesetLimiter_Prototype : ComponentPrototype<global::Quantum.MovesetLimiter> {
      public Quantum.AssetRefMovesetLimiterData MovesetLimiterData;
      /// <summary>
      /// Stored as an array of key/value entries because the inspector attributes present it as a
      /// dictionary; Materialize turns the entries into a frame dictionary.
      /// </summary>
      [Quantum.Inspector.HideInInspectorAttribute()]
      [Quantum.Inspector.DictionaryAttribute()]
      [Quantum.Inspector.DynamicCollectionAttribute()]
      public DictionaryEntry_Int32_MoveLimit_Prototype[] AvailableMoves = new DictionaryEntry_Int32_MoveLimit_Prototype[0];
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        MovesetLimiter component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<MovesetLimiter>(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// An empty array yields a default dictionary handle. Otherwise a dictionary sized to the
      /// entry count is allocated, and for each entry the key is read, its MoveLimit value
      /// materialized into a fresh struct, and the pair added through
      /// PrototypeValidator.AddToDictionary with the context.
      /// </summary>
      public void Materialize(Frame frame, ref global::Quantum.MovesetLimiter result, in PrototypeMaterializationContext context) {
        if (this.AvailableMoves.Length == 0) {
          result.AvailableMoves = default;
        } else {
          var dictionary = frame.AllocateDictionary<Int32, MoveLimit>(result.AvailableMoves, this.AvailableMoves.Length);
          for (int i = 0; i < this.AvailableMoves.Length; ++i) {
            // Key and value are reset to default on every iteration, so each pair is built from
            // its own entry only.
            Int32 key = default;
            global::Quantum.MoveLimit item0 = default;
            key = this.AvailableMoves[i].Key;
            this.AvailableMoves[i].Value.Materialize(frame, ref item0, context);
            PrototypeValidator.AddToDictionary(dictionary, key, item0, context);
          }
          result.AvailableMoves = dictionary;
        }
        // The asset reference is copied after the dictionary is built; it does not influence how
        // the entries are materialized.
        result.MovesetLimiterData = this.MovesetLimiterData;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Component prototype holding an animation trigger name and an execution mode.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.NonDeterministicAnimation))]
    public sealed class NonDeterministicAnimation_Prototype : ComponentPrototype<global::Quantum.NonDeterministicAnimation> {
      /// <summary>
      /// The inspector caps this string at 126 bytes in Unicode encoding; it is a managed string
      /// here and only becomes the component's fixed string in Materialize.
      /// </summary>
      [Quantum.Inspector.MaxStringByteCountAttribute(126, "Unicode")]
      public System.String AnimationTrigger;
      public global::Quantum.Prototypes.StageExecutionMode_Prototype ExecutionMode;
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        NonDeterministicAnimation component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<NonDeterministicAnimation>(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// AssignQString receives the managed string, the value 128 and the context, and writes the
      /// converted string into result.AnimationTrigger through its out parameter; the mode is then
      /// copied directly.
      /// </summary>
      public void Materialize(Frame frame, ref global::Quantum.NonDeterministicAnimation result, in PrototypeMaterializationContext context) {
        PrototypeValidator.AssignQString(this.AnimationTrigger, 128, context, out result.AnimationTrigger);
        result.ExecutionMode = this.ExecutionMode;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Struct prototype whose two identifiers are stored as Int32 hash values; no hashing is done
    /// here, the numbers are copied as entered.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.ObjectVisibilityData))]
    public sealed class ObjectVisibilityData_Prototype : StructPrototype {
      /// <summary>
      /// Materialize copies this and the other two fields verbatim.
      /// </summary>
      public Int32 RigIDHash;
      public Int32 ObjectIDHash;
      public Quantum.QBoolean Visibility;
      
      public void Materialize(Frame frame, ref ObjectVisibilityData result, in PrototypeMaterializationContext context) {
        result.ObjectIDHash = this.ObjectIDHash;
        result.RigIDHash = this.RigIDHash;
        result.Visibility = this.Visibility;
      }
    }
    /// <summary>
    /// Component prototype combining a frame list of child entries with one resolved parent entity
    /// reference.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.ParentObject))]
    public sealed class ParentObject_Prototype : ComponentPrototype<global::Quantum.ParentObject> {
      [Quantum.Inspector.DynamicCollectionAttribute()]
      public ChildEntity_Prototype[] ChildEntities = new ChildEntity_Prototype[0];
      public Quantum.MapEntityId ParentEntity;
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        ParentObject component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<ParentObject>(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// Children are materialized into a frame list in array order (or left as a default handle
      /// when the array is empty), then ParentEntity is resolved through FindMapEntity; the two
      /// steps write separate fields and do not depend on each other.
      /// </summary>
      public void Materialize(Frame frame, ref global::Quantum.ParentObject result, in PrototypeMaterializationContext context) {
        if (this.ChildEntities.Length == 0) {
          result.ChildEntities = default;
        } else {
          var list = frame.AllocateList<global::Quantum.ChildEntity>(result.ChildEntities, this.ChildEntities.Length);
          for (int i = 0; i < this.ChildEntities.Length; ++i) {
            global::Quantum.ChildEntity item = default;
            this.ChildEntities[i].Materialize(frame, ref item, context);
            list.Add(item);
          }
          result.ChildEntities = list;
        }
        PrototypeValidator.FindMapEntity(this.ParentEntity, context, out result.ParentEntity);
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Component prototype whose list holds resolved entity references rather than nested structs.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.PartnersManager))]
    public sealed class PartnersManager_Prototype : ComponentPrototype<global::Quantum.PartnersManager> {
      /// <summary>
      /// Map entity ids, not EntityRef values; each is resolved against the context when the list
      /// is built.
      /// </summary>
      [Quantum.Inspector.DynamicCollectionAttribute()]
      public Quantum.MapEntityId[] CharacterEntities = new Quantum.MapEntityId[0];
      public Int32 CurrentCharacterIndex;
      public Quantum.QBoolean CharacterSwapAllowed;
      public Photon.Deterministic.FP CharacterSwapCooldown;
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        PartnersManager component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<PartnersManager>(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// For a non-empty array a list of EntityRef sized to its length is allocated, and each map
      /// id is resolved through FindMapEntity before being appended. Two ids, for example, give a
      /// list of two references in the same order. The index, swap flag and cooldown are copied
      /// afterwards without any check against the list length.
      /// </summary>
      public void Materialize(Frame frame, ref global::Quantum.PartnersManager result, in PrototypeMaterializationContext context) {
        if (this.CharacterEntities.Length == 0) {
          result.CharacterEntities = default;
        } else {
          var list = frame.AllocateList<EntityRef>(result.CharacterEntities, this.CharacterEntities.Length);
          for (int i = 0; i < this.CharacterEntities.Length; ++i) {
            Quantum.EntityRef item = default;
            PrototypeValidator.FindMapEntity(this.CharacterEntities[i], context, out item);
            list.Add(item);
          }
          result.CharacterEntities = list;
        }
        result.CharacterSwapAllowed = this.CharacterSwapAllowed;
        result.CharacterSwapCooldown = this.CharacterSwapCooldown;
        result.CurrentCharacterIndex = this.CurrentCharacterIndex;
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
    /// <summary>
    /// Component prototype with no data to copy; adding it only marks the entity with a default
    /// PersistentEntity component.
    /// </summary>
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(global::Quantum.PersistentEntity))]
    public sealed class PersistentEntity_Prototype : ComponentPrototype<global::Quantum.PersistentEntity> {
      /// <summary>
      /// Hidden placeholder that Materialize never reads, so its value has no effect on the
      /// component.
      /// </summary>
      [Quantum.Inspector.HideInInspectorAttribute()]
      public Int32 _empty_prototype_dummy_field_;
      
      public override Boolean AddToEntity(Core.FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        PersistentEntity component = default;
        Materialize((Quantum.Frame)f, ref component, in context);
        return f.Set<PersistentEntity>(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// Empty body: the component passed in from AddToEntity stays at its default value.
      /// </summary>
      public void Materialize(Frame frame, ref global::Quantum.PersistentEntity result, in PrototypeMaterializationContext context) {
      }
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) => ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
#pragma warning restore 1591
