/*
 * On execution, sets whether the entity's stage edge is active. When deactivating it, stops the
 * edge grab of the entity recorded in GrabbedEntity and moves that entity's state machine to
 * TargetStateGrabbedEntity.
 */
namespace Quantum
{
  using Quantum.Inspector;
  
  [System.Serializable]
  public unsafe class ModifyStageEdge_Behaviour : StateBehaviour
  {
    public bool Active;

    /// <summary>
    /// Shown in the inspector only when Active is false, which is the only path that uses it.
    /// </summary>
    [DrawIf(nameof(Active), 0)]
    public HashString TargetStateGrabbedEntity;
    
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (EntityUtils.TryGetStageEdge(frame, targetEntityData.Entity, out var stageEdge))
      {
        stageEdge->Active = Active;

        if (!Active)
        {
          var grabbedEntity = stageEdge->GrabbedEntity;
          
          if (EntityUtils.TryGetEdgeGrab(frame, stageEdge->GrabbedEntity, out var edgeGrab))
          {
            edgeGrab->StopEdgeGrab(frame);

            // The state change happens only when the recorded entity has both an edge grab
            // component and a state machine.
            if (EntityUtils.TryGetStateMachine(frame, grabbedEntity, out var ownerStateMachine))
              ownerStateMachine->ChangeState(frame, TargetStateGrabbedEntity.Hash);
          }
        }
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
    }
  }
}
