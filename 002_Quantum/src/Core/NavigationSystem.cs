namespace Quantum.Core
{
  using System;
  using Photon.Deterministic;
  using Task;

  /// <summary>
  /// Runs the navigation in a system.
  /// </summary>
  public unsafe class NavigationSystem : SystemBase, INavigationCallbacks
  {
    private Frame _f;
    protected override TaskHandle Schedule(Frame f, TaskHandle taskHandle)
    {
      // The frame is kept in a field, but only the Update call below reads it during this
      // schedule.
      _f = f;
      return f.Navigation.Update(f, f.DeltaTime, this, taskHandle);
    }

    // The game declares no navigation signals, so the callbacks act here directly.

    public void OnWaypointReached(EntityRef entity, FPVector3 waypoint, Navigation.WaypointFlag waypointFlags, ref Boolean resetAgent)
    {
      // Waypoints that ask for a new path get one.
      resetAgent |= (waypointFlags & Navigation.WaypointFlag.RepathWhenReached) == Navigation.WaypointFlag.RepathWhenReached;
    }

    public void OnSearchFailed(EntityRef entity, ref Boolean resetAgent)
    {
      Log.Warn($"Navigation: no path found for {entity}");
    }

    public void OnMoveAgent(EntityRef entity, FPVector2 desiredDirection)
    {
      // Callback agents walk along the direction at their steering speed.
      var step = desiredDirection * _f.Unsafe.GetPointer<NavMeshSteeringAgent>(entity)->CurrentSpeed * _f.DeltaTime;
      if (_f.Unsafe.TryGetPointer<Transform2D>(entity, out var transform2D)) {
        transform2D->Position += step;
      } else if (_f.Unsafe.TryGetPointer<Transform3D>(entity, out var transform3D)) {
        transform3D->Position += step.XOY;
      }
    }
  }
}
