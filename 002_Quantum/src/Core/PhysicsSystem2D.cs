/*
 * Steps the 2D physics on each frame and passes every collision and trigger callback on to the
 * game's signal of the same kind. OnInit prepares Physics2D once, and then Schedule hands this
 * object to Physics2D.Update as the callback receiver. Each callback casts the FrameBase it
 * receives to Frame so that it can reach Signals.
 */
namespace Quantum.Core
{
  using Task;

  /// <summary>
  /// Resolves collisions events and invokes signals.
  /// </summary>
  public class PhysicsSystem2D : SystemBase, ICollisionCallbacks2D
  {
    public override void OnInit(Frame f)
    {
      f.Physics2D.Init();
    }

    protected override TaskHandle Schedule(Frame f, TaskHandle taskHandle)
    {
      return f.Physics2D.Update(this, f.DeltaTime, taskHandle);
    }

    public void OnCollision2D(FrameBase f, CollisionInfo2D info)
    {
      ((Frame)f).Signals.OnCollision2D(info);
    }
    
    public void OnCollisionEnter2D(FrameBase f, CollisionInfo2D info)
    {
      ((Frame)f).Signals.OnCollisionEnter2D(info);
    }
    
    public void OnCollisionExit2D(FrameBase f, ExitInfo2D info)
    {
      ((Frame)f).Signals.OnCollisionExit2D(info);
    }
    
    public void OnTrigger2D(FrameBase f, TriggerInfo2D info)
    {
      ((Frame)f).Signals.OnTrigger2D(info);
    }
    
    public void OnTriggerEnter2D(FrameBase f, TriggerInfo2D info)
    {
      ((Frame)f).Signals.OnTriggerEnter2D(info);
    }
    
    public void OnTriggerExit2D(FrameBase f, ExitInfo2D info)
    {
      ((Frame)f).Signals.OnTriggerExit2D(info);
    }
  }
}
