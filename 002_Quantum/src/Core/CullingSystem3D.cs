namespace Quantum.Core
{
  using Task;

  /// <summary>
  /// Runs the culling in a system.
  /// </summary>
  public class CullingSystem3D : SystemBase
  {
    protected override TaskHandle Schedule(Frame f, TaskHandle taskHandle)
    {
      return f.Context.Culling.Schedule3D(f, taskHandle);
    }
  }
}
