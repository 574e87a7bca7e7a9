namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Quantum.Inspector;

  /// <summary>
  /// A named group of a state's behaviours. It runs when executed by name, or by itself when the
  /// state raises EventToReact; with HasConditions set, it runs only when Conditions hold.
  /// </summary>
  [Serializable]
  public struct StateGroup {
    public HashString Name;
    public StateGroupEvent EventToReact;
    public bool HasConditions;
    [DrawIf(nameof(HasConditions), 1, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public AdvancedConditionLogicalOperator LogicalOperator;
    [DrawIf(nameof(HasConditions), 1, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
    public AdvancedCondition[] Conditions;
  }

  /// <summary>
  /// A state machine variable and its start value.
  /// </summary>
  [Serializable]
  public struct StateMachineDataVariable {
    public HashString Name;
    public FP Value;
  }

  /// <summary>
  /// How the view plays a visual effect. PlayVFX_Behaviour works on a copy, so it stays a struct.
  /// </summary>
  [Serializable]
  public struct VFXPlayAttributes {
    public bool OverridePosition;
    public VFXVectorSource PositionSource;
    public FPVector3 Position;
    public EntityVariable PositionX;
    public EntityVariable PositionY;
    public EntityVariable PositionZ;
    public bool AddEntityTransformToPosition;
    public VFXVectorSource RotationSource;
    public FPVector3 Rotation;
    public EntityVariable RotationX;
    public EntityVariable RotationY;
    public EntityVariable RotationZ;
    public bool UseGroundNormalRotation;
  }

  [Serializable]
  public struct VFXStopAttributes {
    public bool StopParticles;
  }

  /// <summary>
  /// A treasure that the Collectors mode spawns (in costume CostumeIndex, worth Value), picked with
  /// chance Weight over the sum of weights.
  /// </summary>
  [Serializable]
  public struct TreasureWeightElement {
    public AssetRefGameEntityData GameEntityData;
    public Int32 CostumeIndex;
    public Int32 Value;
    public Int32 Weight;
  }

  /// <summary>
  /// The clips of one sub-animator, found by its id hash.
  /// </summary>
  [Serializable]
  public struct SubAnimatorClipsInfo {
    public Int32 SubAnimatorId;
    public AssetRefAnimationClipData[] ClipsDataRefs;
  }

  /// <summary>
  /// One clip to play on a named sub-animator.
  /// </summary>
  [Serializable]
  public struct SubAnimationPlayableInfo {
    public HashString SubanimatorName;
    public HashString Animation;
    [DrawWithLabel]
    public EntityVariable Speed;
    [DrawWithLabel]
    public EntityVariable Weight;
    public bool Loop;
    public int StartFrame;
    public int EndFrame;
  }

  /// <summary>
  /// The animation frame at which baked visibility changes.
  /// </summary>
  [Serializable]
  public struct VisibilityFrame {
    public int Frame;
  }
}
