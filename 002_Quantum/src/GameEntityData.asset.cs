/*
 * Enums naming game entity variables, entity types and camera target variables.
 */
using System;

namespace Quantum
{
  /// <summary>
  /// Numbered by position: Visible is 0 and LastSpawnedEntityIndex is 14.
  /// </summary>
  public enum GameEntityVariable
  {
    Visible,
    CostumeIndex,
    FacingDirection,
    SmoothRotationStart,
    Rotation,
    RootRotation,
    Scale,
    RotationPivotX,
    RotationPivotY,
    NameID,
    EntityType,
    Index,
    OwnerIndex,
    OriginalOwnerIndex,
    LastSpawnedEntityIndex
  }

  public enum GameEntityType
  {
    None = 0,
    Character,
    Projectile,
    Item,
    Stage,
    Hazard
  }  

  public enum CameraTargetVariable
  {
    Active,
    Visible
  }
}
