/*
 * Holds one shared FrameSerializer.Delegate for each serialized data type and fills them all in a
 * single pass. Every field starts as null and stays null until Init runs InitGen, so Init must be
 * called before any code invokes one of these delegates. Invoking a null delegate throws
 * NullReferenceException. Init goes through CallOnce keyed by the private Tag struct. InitGen
 * binds each field to the static Serialize method of its type, except for plain int, which gets a
 * lambda that casts the pointer.
 */
using Photon.Deterministic;
using System;
using System.Runtime.CompilerServices;

namespace Quantum {
  public static unsafe partial class StaticDelegates {
    /// <summary>
    /// Tag serves only as a type argument. Because it is private, CallOnce&lt;Tag&gt; is a closed
    /// generic type that no code outside StaticDelegates can name, so no other caller shares it.
    /// </summary>
    struct Tag { }
    /// <summary>
    /// A delegate field defaults to null, and writing default only makes that explicit. The working
    /// value for this field and each one below is assigned in InitGen.
    /// </summary>
    public static FrameSerializer.Delegate       SerializeEntityRef                                 = default;
    public static FrameSerializer.Delegate       SerializeInputTimer                                = default;
    public static FrameSerializer.Delegate       SerializeInt32                                     = default;
    public static FrameSerializer.Delegate       SerializeHitBox                                    = default;
    public static FrameSerializer.Delegate       SerializeHurtBox                                   = default;
    public static FrameSerializer.Delegate       SerializeCustomAnimatorPlayableClipInfo            = default;
    public static FrameSerializer.Delegate       SerializeAnimationSpeedElement                     = default;
    public static FrameSerializer.Delegate       SerializeCustomSubAnimatorPlayableClipInfo         = default;
    public static FrameSerializer.Delegate       SerializeGameEntityReference                       = default;
    public static FrameSerializer.Delegate       SerializeObjectVisibilityData                      = default;
    public static FrameSerializer.Delegate       SerializeSlotAttachmentData                        = default;
    public static FrameSerializer.Delegate       SerializeRuntimeGameSpeedModifier                  = default;
    public static FrameSerializer.Delegate       SerializeInputValue                                = default;
    public static FrameSerializer.Delegate       SerializeStageEntity                               = default;
    public static FrameSerializer.Delegate       SerializeRuntimeMechanicTutorialGoal               = default;
    public static FrameSerializer.Delegate       SerializeMoveLimit                                 = default;
    public static FrameSerializer.Delegate       SerializeChildEntity                               = default;
    public static FrameSerializer.Delegate       SerializeExperienceEventData                       = default;
    public static FrameSerializer.Delegate       SerializeHitEvent                                  = default;
    public static FrameSerializer.Delegate       SerializeActionData                                = default;
    public static FrameSerializer.Delegate       SerializeSFXToExecute                              = default;
    public static FrameSerializer.Delegate       SerializeAssetGuid                                 = default;
    public static FrameSerializer.Delegate       SerializeScheduledBehaviour                        = default;
    public static FrameSerializer.Delegate       SerializeQString128                                = default;
    public static FrameSerializer.Delegate       SerializeFP                                        = default;
    public static FrameSerializer.Delegate       SerializeRuntimeStatusEffect                       = default;
    public static FrameSerializer.Delegate       SerializeStatusEffectAttributeModifier             = default;
    public static FrameSerializer.Delegate       SerializeFPVector2                                 = default;
    public static FrameSerializer.Delegate       SerializeTargetStatePerEntity                      = default;
    public static FrameSerializer.Delegate       SerializeInput                                     = default;

    /// <summary>
    /// The lambda wraps InitGen so that CallOnce&lt;Tag&gt; controls whether the assignments run.
    /// All fields are then set together inside that single invocation, not one at a time.
    /// </summary>
    public static void Init() {
      CallOnce<Tag>.Invoke(() => {
        InitGen();
      });
    }
    /// <summary>
    /// Each method-group assignment compiles only if the static Serialize of that type matches the
    /// signature of FrameSerializer.Delegate. Changing such a signature therefore breaks the build
    /// here, not at run time.
    /// </summary>
    static void InitGen() {
      SerializeEntityRef                          = EntityRef.Serialize;
      SerializeInputTimer                         = InputTimer.Serialize;
      // System.Int32 has no Serialize method of the delegate's shape, so this lambda adapts it. It
      // reinterprets the untyped pointer v as int* and passes it to the serializer's stream. This
      // cast is why the class is declared unsafe.
      SerializeInt32                              = (v, s) => { s.Stream.Serialize((int*)v); };
      SerializeHitBox                             = HitBox.Serialize;
      SerializeHurtBox                            = HurtBox.Serialize;
      SerializeCustomAnimatorPlayableClipInfo     = CustomAnimatorPlayableClipInfo.Serialize;
      SerializeAnimationSpeedElement              = AnimationSpeedElement.Serialize;
      SerializeCustomSubAnimatorPlayableClipInfo  = CustomSubAnimatorPlayableClipInfo.Serialize;
      SerializeGameEntityReference                = GameEntityReference.Serialize;
      SerializeObjectVisibilityData               = ObjectVisibilityData.Serialize;
      SerializeSlotAttachmentData                 = SlotAttachmentData.Serialize;
      SerializeRuntimeGameSpeedModifier           = RuntimeGameSpeedModifier.Serialize;
      SerializeInputValue                         = InputValue.Serialize;
      SerializeStageEntity                        = StageEntity.Serialize;
      SerializeRuntimeMechanicTutorialGoal        = RuntimeMechanicTutorialGoal.Serialize;
      SerializeMoveLimit                          = MoveLimit.Serialize;
      SerializeChildEntity                        = ChildEntity.Serialize;
      SerializeExperienceEventData                = ExperienceEventData.Serialize;
      SerializeHitEvent                           = HitEvent.Serialize;
      SerializeActionData                         = ActionData.Serialize;
      SerializeSFXToExecute                       = SFXToExecute.Serialize;
      SerializeAssetGuid                          = AssetGuid.Serialize;
      SerializeScheduledBehaviour                 = ScheduledBehaviour.Serialize;
      SerializeQString128                         = QString128.Serialize;
      SerializeFP                                 = FP.Serialize;
      SerializeRuntimeStatusEffect                = RuntimeStatusEffect.Serialize;
      SerializeStatusEffectAttributeModifier      = StatusEffectAttributeModifier.Serialize;
      SerializeFPVector2                          = FPVector2.Serialize;
      SerializeTargetStatePerEntity               = TargetStatePerEntity.Serialize;
      // A field added to the list above needs a matching assignment in this method, or it is still
      // null after Init and throws when invoked.
      SerializeInput                              = Input.Serialize;
    }
  }
} 

#pragma warning restore 109
