namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;
  using Core;
  using static Navigation;
  using Physics2D;
  using Physics3D;

  public enum CharacterMovementType {
    None,
    FreeFall,
    SlopeFall,
    Horizontal
  }

  /// <summary>
  ///   Contains the various flags for callbacks.
  /// </summary>
  [Flags]
  public enum CallbackFlags {
    None = 0,

    /// <summary>
    ///   Contains collision flags for dynamic bodies.
    /// </summary>
    OnDynamicCollision      = 1 << 0,
    /// <summary>
    /// Enter and exit bits follow each per-frame bit, so each group uses three consecutive bits.
    /// </summary>
    OnDynamicCollisionEnter = 1 << 1,
    OnDynamicCollisionExit  = 1 << 2,

    /// <summary>
    ///   Contains collision flags for static bodies.
    /// </summary>
    OnStaticCollision       = 1 << 3,
    OnStaticCollisionEnter  = 1 << 4,
    OnStaticCollisionExit   = 1 << 5,

    /// <summary>
    ///   Contains trigger flags for dynamic bodies.
    /// </summary>
    OnDynamicTrigger        = 1 << 6,
    OnDynamicTriggerEnter   = 1 << 7,
    OnDynamicTriggerExit    = 1 << 8,

    /// <summary>
    ///   Contains trigger flags for static bodies.
    /// </summary>
    OnStaticTrigger         = 1 << 9,
    OnStaticTriggerEnter    = 1 << 10,
    OnStaticTriggerExit     = 1 << 11,
  }

  /// <summary>
  /// 0 means failure, so a zero or default value never reads as success.
  /// </summary>
  public enum AddResult {
    /// <summary>
    ///   Returned when no component could be added because the entity does not exist.
    /// </summary>
    EntityDoesNotExist = 0,

    /// <summary>
    ///   Returned when no component could be added because the component was already present at the entity.
    /// </summary>
    ComponentAlreadyExists = 1,

    /// <summary>
    ///   Returned when the component was added.
    /// </summary>
    ComponentAdded = 2,
  }

  /// <summary>
  /// 0 means the entity was missing; updated and added are both successes.
  /// </summary>
  public enum SetResult {
    /// <summary>
    ///   Returned when no component could be set because the entity does not exist.
    /// </summary>
    EntityDoesNotExist = 0,

    /// <summary>
    ///   Returned when an existing component was updated.
    /// </summary>
    ComponentUpdated = 1,

    /// <summary>
    ///   Returned when a component was added.
    /// </summary>
    ComponentAdded = 2,
  }

  /// <summary>
  /// Circle is 1 and the other shapes follow as single bits, although the enum has no Flags
  /// attribute.
  /// </summary>
  public enum Shape2DType : byte {
    None = 0,
    Circle = 1,
    Polygon = 1 << 1,
    Box = 1 << 2,
    Edge = 1 << 3,
    Compound = 1 << 4
  }

  /// <summary>
  /// FreezeAll is 7, which equals FreezeX | FreezeY | FreezeZ.
  /// </summary>
  [Flags]
  public enum RotationFreezeFlags : byte {
    None = 0,
    FreezeX   = 1,
    FreezeY   = 2,
    FreezeZ   = 4,
    FreezeAll = 7,
  }
}
