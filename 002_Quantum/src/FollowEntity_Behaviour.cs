/*
 * Pins an entity to another entity on every update. The entity to follow is resolved from
 * EntityToFollow and, optionally, a parameter ID. The offset built from XOffset and YOffset is
 * converted from the followed entity's local space to a world point and written as this entity's
 * position. Facing can be copied across as well.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using Quantum.Inspector;

  [System.Serializable]
  public unsafe class FollowEntity_Behaviour : StateBehaviourWithEndFrame
  {
    public BehaviourTargetEntity EntityToFollow;

    [DrawIf("EntityToFollow", 1, compareOperator: DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
    public HashString EntityToFollowParameterID;

    [DrawWithLabel]
    public EntityVariable XOffset;

    [DrawWithLabel]
    public EntityVariable YOffset;

    public bool UseEntityFacingDirection = false;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      HasUpdateLogic = true;
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
      // If no entity resolves, position and facing are left unchanged for this update.
      if (EntityUtils.TryGetTargetEntity(frame, targetEntityData, EntityToFollow, EntityToFollowParameterID, out CachedEntityData entityToFollow))
      {
        targetEntityData.Transform->Position = MathUtils.LocalToWorldPoint(frame, entityToFollow.Entity, entityToFollow.Transform, new FPVector2(XOffset.GetValue(frame, targetEntityData), YOffset.GetValue(frame, targetEntityData)), false);

        if (UseEntityFacingDirection)
        {
          targetEntityData.GameEntity->FacingDirection = entityToFollow.GameEntity->FacingDirection;
        }
      }
    }
  }
}
