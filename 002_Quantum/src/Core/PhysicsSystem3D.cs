namespace Quantum.Core
{
  using Task;

  /// <summary>
  /// Runs the 3D physics in a system; collisions and triggers reach the game's 3D signals.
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
      // The game declares no CollisionEnter3D signal.
    }

    public void OnCollisionExit3D(FrameBase f, ExitInfo3D info)
    {
      // The game declares no CollisionExit3D signal.
    }

    public void OnTrigger3D(FrameBase f, TriggerInfo3D info)
    {
      ((Frame)f).Signals.OnTrigger3D(info);
    }

    public void OnTriggerEnter3D(FrameBase f, TriggerInfo3D info)
    {
      // The game declares no TriggerEnter3D signal.
    }

    public void OnTriggerExit3D(FrameBase f, ExitInfo3D info)
    {
      // The game declares no TriggerExit3D signal.
    }
  }
}
