namespace Quantum.Core
{
  using Task;

  /// <summary>
  /// Runs the 3D physics in a system.
  /// </summary>
  public class PhysicsSystem3D : SystemBase
  {
    protected override TaskHandle Schedule(Frame f, TaskHandle taskHandle)
    {
      // Unlike the 2D system, no collision callbacks are forwarded to game signals here.
      return f.Physics3D.Update(this, f.DeltaTime, taskHandle);
    }
  }
}
