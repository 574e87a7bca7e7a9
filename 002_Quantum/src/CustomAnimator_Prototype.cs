/*
 * Holds the serialized starting state of a CustomAnimator component. It has two fixed-size clip
 * arrays of length 5, ten speed-data arrays (five current, five previous), a dictionary of
 * sub-animator clips stored as key/value entries, asset references, and blend and transition
 * values. AddToEntity creates an empty component, fills it through Materialize, and sets it on the
 * entity. The dynamic arrays start empty, so a component built from defaults has no speed or
 * sub-clip entries.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum {
  using Prototypes;

  namespace Prototypes {
    [System.SerializableAttribute()]
    [PrototypeAttribute(typeof(Quantum.CustomAnimator))]
    public sealed partial class CustomAnimator_Prototype : ComponentPrototype<CustomAnimator> {
      /// <summary>
      /// ArrayLength(5) fixes the length at five. The array starts with five null slots, and
      /// PreviousClips below is built the same way.
      /// </summary>
      [HideInInspectorAttribute()]
      [ArrayLengthAttribute(5)]
      public CustomAnimatorPlayableClipInfo_Prototype[] CurrentClips = new CustomAnimatorPlayableClipInfo_Prototype[5];
      [HideInInspectorAttribute()]
      [ArrayLengthAttribute(5)]
      public CustomAnimatorPlayableClipInfo_Prototype[] PreviousClips = new CustomAnimatorPlayableClipInfo_Prototype[5];
      /// <summary>
      /// Each of the ten speed-data arrays starts with zero elements and is marked as a dynamic
      /// collection, so its length can change, unlike the fixed clip arrays.
      /// </summary>
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public AnimationSpeedElement_Prototype[] CurrentSpeedData0 = new AnimationSpeedElement_Prototype[0];
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public AnimationSpeedElement_Prototype[] CurrentSpeedData1 = new AnimationSpeedElement_Prototype[0];
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public AnimationSpeedElement_Prototype[] CurrentSpeedData2 = new AnimationSpeedElement_Prototype[0];
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public AnimationSpeedElement_Prototype[] CurrentSpeedData3 = new AnimationSpeedElement_Prototype[0];
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public AnimationSpeedElement_Prototype[] CurrentSpeedData4 = new AnimationSpeedElement_Prototype[0];
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public AnimationSpeedElement_Prototype[] PreviousSpeedData0 = new AnimationSpeedElement_Prototype[0];
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public AnimationSpeedElement_Prototype[] PreviousSpeedData1 = new AnimationSpeedElement_Prototype[0];
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public AnimationSpeedElement_Prototype[] PreviousSpeedData2 = new AnimationSpeedElement_Prototype[0];
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public AnimationSpeedElement_Prototype[] PreviousSpeedData3 = new AnimationSpeedElement_Prototype[0];
      [HideInInspectorAttribute()]
      [DynamicCollectionAttribute()]
      public AnimationSpeedElement_Prototype[] PreviousSpeedData4 = new AnimationSpeedElement_Prototype[0];
      public QBoolean        Active;
      /// <summary>
      /// AnimationsPool and BakedJointsData are asset references, and Entity is a map id that needs
      /// the context to become an EntityRef.
      /// </summary>
      public AssetRefAnimationsPoolData AnimationsPool;
      public MapEntityId     Entity;
      public AssetRefAnimationBakedJointsData BakedJointsData;
      [HideInInspectorAttribute()]
      public Int32 HighestWeightClipIndex;
      [HideInInspectorAttribute()]
      public FP       HighestWeightClipTime;
      [HideInInspectorAttribute()]
      public FP       TransitionDuration;
      [HideInInspectorAttribute()]
      public FP       TransitionTime;
      /// <summary>
      /// Dictionary contents are stored as an array of Int32 keyed entries. Each entry pairs a key
      /// with a CustomSubAnimatorPlayableClipInfo_Prototype.
      /// </summary>
      [DictionaryAttribute()]
      [DynamicCollectionAttribute()]
      public DictionaryEntry_Int32_CustomSubAnimatorPlayableClipInfo_Prototype[] SubAnimatorClip = new DictionaryEntry_Int32_CustomSubAnimatorPlayableClipInfo_Prototype[0];
      [HideInInspectorAttribute()]
      public QBoolean Blend1DActive;
      [HideInInspectorAttribute()]
      public QBoolean Blend2DActive;
      [HideInInspectorAttribute()]
      public FP CurrentBlendX;
      [HideInInspectorAttribute()]
      public FP CurrentBlendY;
      [HideInInspectorAttribute()]
      public FP Speed;
      /// <summary>
      /// Returns true only when Set reports ComponentAdded; any other SetResult gives false.
      /// </summary>
      public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
        CustomAnimator component = new CustomAnimator();
        Materialize((Frame)f, ref component, in context);
        return f.Set(entity, component) == SetResult.ComponentAdded;
      }
      /// <summary>
      /// The cast routes the visitor to the CustomAnimator_Prototype overload of Visit.
      /// </summary>
      public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
        ((ComponentPrototypeVisitor)visitor).Visit(this);
      }
    }
  }
}
