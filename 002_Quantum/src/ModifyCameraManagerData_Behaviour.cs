/*
 * On execution, finds the camera manager and sets its active flag. It also replaces the manager's
 * data asset reference when UpdateCameraManagerData is set. Without a camera manager, nothing
 * changes.
 */
namespace Quantum
{
  [System.Serializable]
  public unsafe class ModifyCameraManagerData_Behaviour : StateBehaviour
  {
    public bool UpdateCameraManagerData = true;
    public AssetRefCameraManagerData NewCameraManagerData;
    public bool Active = true;
    
    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      if (CameraManager.TryFind(frame, out var cameraManager))
      {
        if (UpdateCameraManagerData)
          cameraManager->CameraManagerData = NewCameraManagerData;

        // Active is applied regardless of UpdateCameraManagerData, so leaving it at its default of
        // true re-enables the camera manager.
        cameraManager->Active = Active;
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
