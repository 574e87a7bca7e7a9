namespace Quantum.Core
{
  using Task;

  /// <summary>
  /// Runs the navigation in a system.
  /// </summary>
  public class NavigationSystem : SystemBase
  {
    private Frame _f;
    protected override TaskHandle Schedule(Frame f, TaskHandle taskHandle)
    {
      // The frame is kept in a field, but only the Update call below reads it during this
      // schedule.
      _f = f;
      return f.Navigation.Update(f, f.DeltaTime, this, taskHandle);
    }
  }
}
