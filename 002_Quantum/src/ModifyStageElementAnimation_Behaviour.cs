/*
 * On execution, reconfigures the entity's dynamic stage element. It sets the active flag,
 * optionally swaps the keyframe data and loop mode, then reinitializes the element with OnInit.
 * Entities without the component are left unchanged.
 */
namespace Quantum
{
  using Photon.Analyzer;
  
  [System.Serializable]
  public unsafe class ModifyStageElementAnimation_Behaviour : StateBehaviour
  {
    public bool Active;
    /// <summary>
    /// UpdateData and UpdateLoopMode gate the two replacements; when a flag is false, the current
    /// keyframe data or loop mode is kept.
    /// </summary>
    public bool UpdateData;
    public AssetRefTransformKeyFramesData NewTransformKeyFramesData;
    public bool UpdateLoopMode;
    public LoopMode NewMode;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      var dynamicStageElementComponent = DynamicStageElement.GetComponent(frame, targetEntityData);

      if (dynamicStageElementComponent != null)
      {
        if (dynamicStageElementComponent->Active != Active)
          dynamicStageElementComponent->Active = Active;

        if (UpdateData)
          dynamicStageElementComponent->TransformKeyFramesData = NewTransformKeyFramesData;

        if (UpdateLoopMode)
          dynamicStageElementComponent->LoopMode = NewMode;
        
        // OnInit runs on every execution, even when no field changed, so the element is
        // reinitialized each time.
        dynamicStageElementComponent->OnInit(frame, targetEntityData.Entity);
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
