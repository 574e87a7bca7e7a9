/*
 * Callbacks raised for navigation agents on reaching a waypoint, on a failed path search, and on
 * movement; the first two can set resetAgent through their ref parameter.
 */
namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using Core;
  using Photon.Deterministic;
  using static Navigation;
  using Physics2D;

  public unsafe interface INavigationCallbacks {
    void OnWaypointReached(EntityRef entity, FPVector3 waypoint, WaypointFlag waypointFlags, ref Boolean resetAgent);
    void OnSearchFailed(EntityRef entity, ref Boolean resetAgent);
    void OnMoveAgent(EntityRef entity, FPVector2 desiredDirection);
  }

}
