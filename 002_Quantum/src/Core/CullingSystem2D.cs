namespace Quantum.Core
{
  using Task;

  /// <summary>
  /// Runs the culling in a system.
  /// </summary>
  public class CullingSystem2D : SystemBase
  {
    protected override TaskHandle Schedule(Frame f, TaskHandle taskHandle)
    {
      // This uses the 2D culling path; CullingSystem3D uses Schedule3D instead.
      return f.Context.Culling.Schedule2D(f, taskHandle);
    }
  }
}
