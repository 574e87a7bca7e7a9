/*
 * On execution, sets the stage timeline's frame time to NewResetTimelineValue, provided a stage
 * timeline exists in the frame.
 */
using Photon.Deterministic;

namespace Quantum
{
  [System.Serializable]
  public unsafe class ResetTimeline_Behaviour : StateBehaviour
  {
    /// <summary>
    /// The value is written as is, so a nonzero value moves the timeline to that time rather than
    /// to its start.
    /// </summary>
    public FP NewResetTimelineValue = 0;
    
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (StageTimeline.TryFind(frame, out var timeline))
        timeline->StageFrameTime = NewResetTimelineValue;
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
    }
  }
}
