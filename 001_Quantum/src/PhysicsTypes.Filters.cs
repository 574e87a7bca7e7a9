namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;
  using Core;
  using static Navigation;
  using Physics2D;
  using Physics3D;

  /// <summary>
  /// Bit flags that can be combined. ComputeDetailedInfo sits at bit 15, apart from the hit
  /// filters.
  /// </summary>
  [Flags]
  public enum QueryOptions {
    /// <summary>
    ///   Whether to consider static colliders in the query.
    /// </summary>
    HitStatics = 1 << 0,

    /// <summary>
    ///   Whether to consider kinematic colliders in the query.
    /// </summary>
    HitKinematics = 1 << 1,

    /// <summary>
    ///   Whether to consider dynamic colliders in the query.
    /// </summary>
    HitDynamics = 1 << 2,

    /// <summary>
    ///   Whether to consider triggers in the query.
    /// </summary>
    HitTriggers = 1 << 3,

    /// <summary>
    ///   Used for ray queries to get start inside and safe penetration distance, etc.
    /// </summary>
    ComputeDetailedInfo = 1 << 15,

    /// <summary>
    /// HitAll does not include ComputeDetailedInfo.
    /// </summary>
    HitAll = HitStatics | HitKinematics | HitDynamics | HitTriggers,
  };
}
