namespace Quantum.Core
{
  using Task;

  /// <summary>
  /// Runs the 3D physics in a system and resolves its collision events into signals.
  /// </summary>
  public class PhysicsSystem3D : SystemBase, ICollisionCallbacks3D
  {
    protected override TaskHandle Schedule(Frame f, TaskHandle taskHandle)
    {
      return f.Physics3D.Update(this, f.DeltaTime, taskHandle);
    }

    public void OnCollision3D(FrameBase f, CollisionInfo3D info)
    {
      ((Frame)f).Signals.OnCollision3D(info);
    }

    public void OnCollisionEnter3D(FrameBase f, CollisionInfo3D info)
    {
      ((Frame)f).Signals.OnCollisionEnter3D(info);
    }

    public void OnCollisionExit3D(FrameBase f, ExitInfo3D info)
    {
      ((Frame)f).Signals.OnCollisionExit3D(info);
    }

    public void OnTrigger3D(FrameBase f, TriggerInfo3D info)
    {
      ((Frame)f).Signals.OnTrigger3D(info);
    }

    public void OnTriggerEnter3D(FrameBase f, TriggerInfo3D info)
    {
      ((Frame)f).Signals.OnTriggerEnter3D(info);
    }

    public void OnTriggerExit3D(FrameBase f, ExitInfo3D info)
    {
      ((Frame)f).Signals.OnTriggerExit3D(info);
    }
  }
}
