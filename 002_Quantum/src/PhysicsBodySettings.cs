/*
 * Enumerates physics body, physics collider and kinematic body variables, all numbered by
 * position.
 */
using Photon.Deterministic;

namespace Quantum
{
  /// <summary>
  /// No values are explicit, so order sets each number: Grounded is 12, Gravity 18, TotalVelocityX
  /// 44 and TotalVelocityLength 59. Inserting or moving a member renumbers every member after it.
  /// </summary>
  public enum PhysicsBodyVariable
  {
    Active,
    CorrectionEnabled,
    BounceEnabled,
    TargetVelocityX,
    TargetVelocityY,
    VelocityX,
    VelocityY,
    ForceSnapToGround,
    CanLeaveEdges,
    CanFallThrough,
    IgnoreThinPlatforms,
    IgnoreThinPlatformFrames,

    // Info #
    Grounded,
    OnFloor,
    OnCeiling,
    OnLeftWall,
    OnRightWall,
    FramesInAir,
    
    // Gravity #
    Gravity,
    GravityMultiplier,
    FallSpeed,
    
    // Air #
    AirSpeed,
    AirAcceleration,
    AirFriction,
    AirExtraFrictionThresholdMax,
    AirExtraFrictionThresholdMin,
    AirExtraFrictionFactor,

    // Ground #
    WalkSlowSpeed,
    WalkFastSpeed,
    RunSpeed,
    GroundAcceleration,
    GroundFriction,
    GroundExtraFrictionThresholdMax,
    GroundExtraFrictionThresholdMin,
    GroundExtraFrictionFactor,

    //Floor #
    FloorRotationInfluence,
    FloorRotationSpeed,
    
    // Knockback #    
    KnockbackDecay,
    
    /// <summary>
    /// TargetGroundFriction is 38 and follows KnockbackDecay; the heading comments group members
    /// but do not affect numbering.
    /// </summary>
    TargetGroundFriction,
    
    // Crowd #
    CrowdPushEnabled,
    CrowdPushRadius,
    CrowdPushMinForce,
    CrowdPushMaxForce,
    
    // Thin Platform
    IsOverThinPlatform,

    // TotalVelocity #
    TotalVelocityX,
    TotalVelocityY,

    // Blastzones #
    DetectBlastzones,
    DetectTopBlastzone,

    // More Normals #
    GroundNormalX,
    GroundNormalY,
    
    CeilingNormalX,
    CeilingNormalY,
    
    LeftWallNormalX,
    LeftWallNormalY,
    
    RightWallNormalX,
    RightWallNormalY,
    
    IsGoingDownSlope,
    IsGoingUpSlope,

    VelocityLength,
    TotalVelocityLength
  }

  public enum PhysicsColliderVariable
  {
    /// <summary>
    /// PhysicsColliderVariable holds only Enabled, value 0.
    /// </summary>
    Enabled,
  }

  public enum KinematicBodyVariable
  {
    /// <summary>
    /// These reuse the names Active, VelocityX and VelocityY with values 0 to 2, while the same
    /// names in PhysicsBodyVariable are 0, 5 and 6.
    /// </summary>
    Active,
    VelocityX,
    VelocityY,
  }
}
