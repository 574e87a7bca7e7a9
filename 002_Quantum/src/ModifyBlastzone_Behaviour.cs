/*
 * On execution, overwrites the corners of the blast zone found in the frame with the configured
 * TopLeft and RightDown points. If no blast zone exists, nothing changes.
 */
using Photon.Deterministic;

namespace Quantum
{
  using Photon.Analyzer;
  
  [System.Serializable]
  public unsafe class ModifyBlastzone_Behaviour : StateBehaviour
  {
    public FPVector2 TopLeft;
    public FPVector2 RightDown;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (Blastzone.TryFind(frame, out var blastzone))
      {
        blastzone->TopLeft = TopLeft;
        // RightDown is stored as the blast zone's BottomRight corner.
        blastzone->BottomRight = RightDown;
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
