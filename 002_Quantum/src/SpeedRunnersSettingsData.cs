/*
 * Asset of tuning values for character movement, boost, jumps, camera, blastzone, accolade
 * cooldowns, tutorials and effect identifiers, with no logic. Fields without an initializer start
 * at their type's default until set in the asset. Many initializers are written as fractions, and
 * their resulting values are given beside them.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum.Inspector;
  using System;
  using Byte = System.Byte;
  using Int16 = System.Int16;
  using Int32 = System.Int32;
  using Int64 = System.Int64;
  using SByte = System.SByte;
  using UInt16 = System.UInt16;
  using UInt32 = System.UInt32;
  using UInt64 = System.UInt64;
  [Serializable]
  public class SpeedRunnersSettingsData : AssetObject {
    [Header("Match")]
    public FP RoundWonSlowdownMultiplier;
    [Header("General VFX")]
    public HashString InviciDrillActiveVFX_ID;
    public HashString InviciDrillGroundedVFX_ID;
    public HashString SwitchActivationVFX_ID;
    [Header("Accolades VFX")]
    public HashString SuperSpeedVFX_ID;
    public HashString DoubleHitVFX_ID;
    public HashString TripleHitVFX_ID;
    public HashString BackfiredVFX_ID;
    public HashString BigAirVFX_ID;
    public HashString TackleVFX_ID;
    public HashString GotchaVFX_ID;
    public HashString RevengeVFX_ID;
    public HashString StillAliveVFX_ID;
    public HashString DodgedVFX_ID;
    public HashString TheDistanceVFX_ID;
    public HashString FreezeVFX_ID;
    public HashString DeflectedVFX_ID;
    public HashString BlockedVFX_ID;
    public HashString TreasureVFX_ID;
    [Header("General SFX")]
    public String SwitchActivationSFX_ID;
    [Header("Cooldown")]
    public Int32 HookCooldownFrames;
    public Int32 SlideCooldownFrames;
    [Header("Boost")]
    public FP MinBoost;
    public FP MaxBoost;
    public FP BoostDepletionRate;
    public FP BoostFillRate;
    public FP WallJumpAngle;
    [Header("Wall Climb")]
    public FPVector2 AboveWallCheckLinecastStart;
    public FP AboveWallCheckLinecastDistance;
    public FP DistanceToStepUp;
    public FPVector2 StepUpLinecastStart;
    public FP StepUpLinecastDistance;
    public ColorRGBA StepUpLinecastColor;
    public FP MaxWalkVelocity;
    public FP MaxRunVelocity;
    public FP MaxBoostVelocity;
    public FP MaxHookVelocity;
    public FP MinVelocityToSlide;
    public FP MinVelocityForDrag;
    public FP TerminalVelocity;
    [Space(10)]
    public FP BrakeDeceleration;
    public FP SlideDeceleration;
    public FP SlideDecelerationPostBoosting;
    public FP SlideDecelerationForBoost;
    public FP BoostDeceleration;
    [Space(10)]
    public FP WalkAcceleration;
    public FP RunAcceleration;
    public FP AirAcceleration;
    public FP AirAccelerationAfterWallJump;
    [Space(10)]
    public FP BoostWalkAcceleration;
    public FP BoostRunAcceleration;
    public FP BoostAcceleration;
    [Space(10)]
    public FP GroundDeceleration;
    public FP AirDeceleration;
    [Space(10)]
    public FP MaxSwingSpeed;
    public FP SwingDeceleration;
    [Space(10)]
    public FP MaxSuperBoostVelocity;
    public FP SuperBoostAcceleration;
    public FP SuperBoostDeceleration;
    [Space(10)]
    public FP StunnedAcceleration;
    public FP StunnedTurnAcceleration;
    public FP StunnedDeceleration;
    public FP StunnedMaxVelocity;
    [Header("Slope Surf")]
    public HashString SlopeSurfActivationVFX_ID;
    public HashString SlopeSurfActivationSFX_ID;
    [Header("Camera")]
    public SimpleAABB DefaultViewPort = new SimpleAABB(new FPVector2(0, 0), new FPVector2(780 / (FP)32, -480 / (FP)32));
    public FP MinZoom = FP._1;
    /// <summary>
    /// Works out to 1 + 0.25 + 0.10 = 1.35.
    /// </summary>
    public FP MaxZoom = FP._1 + FP._0_25 + FP._0_10;
    public FP ZoomInSpeed = FP._0_50;
    public FP ZoomOutSpeed = FP._5;
    public FP MovementSmoothing = FP._5;
    /// <summary>
    /// The vertical offset is 150 / 32 = 4.6875.
    /// </summary>
    public FPVector2 CameraOffset = new FPVector2(0, (FP)150 / 32);
    /// <summary>
    /// Gives 425 / 1000 = 0.425 on both axes.
    /// </summary>
    public FPVector2 MaxDistanceToCenter = FPVector2.One * ((FP)425 / FP._1000);
    /// <summary>
    /// Works out to 0.35.
    /// </summary>
    public FP MaxSuddenDeathZoom = (FP)35 / 100;
    public FP SinglePlayerMovementSmoothing = 5;
    /// <summary>
    /// The vertical offset is 33 / 10 = 3.3.
    /// </summary>
    public FPVector2 SinglePlayerCameraOffset = new FPVector2(0, (FP)33 / 10); 
    [Header("Accolades Cooldown")]
    public Int32 SuperSpeedAccoladeCooldownFrames = 180;
    public Int32 BigAirAccoladeCooldownFrames = 180;
    public Int32 FloorIsLavaAccoladeRequiredFrames = 1800;

    //Arena
    public string SuddenDeathActivationSFX_ID = "event:/StageElements/Sudden Death Activate";
    public string BoostSFX_ID = "event:/CharactersSFX/CharacterBase/SuperSpeed";

    [Header("Tutorials")]
    public HashString SlopeSurfGoalID = new HashString("SlopeSurf");
    public HashString ReverseGrappleGoalID = new HashString("ReverseGrapple");

    [Header("Blastzone")]
    public FP BlastzoneMinimalSizePercent = (FP)35 / (FP)100;
    public FP BlastzoneReduceSpeed = FP._0_01;
    public FP BlastzoneTimeToForceReduction = 120;
    public FP BlastzoneTimeToShowTimer = 90;
    /// <summary>
    /// The last remaining player is given 40 frames in the blastzone before a knockout, against 120
    /// for other players.
    /// </summary>
    public FP LastPlayerFramesInBlastzoneToKO = 40;
    public FP NonLastPlayerFramesInBlastzoneToKO = 120;

    [Header("Hazards and Items")]
    public FP RocketKnockback = 500 / (FP)32;
    public FP DefaultAttackKnockback = 12;
    public Int32 WallSlideCooldownFrames = 10;
    public Int32 ObstacleCooldownTime = 24; 
    public Int32 RoundStartItemUseCooldownFrames = 30;
    public Int32 ItemUseCooldownFramesOnPickup = 30;

    [Header("Frame windows")]
    public Int32 ReverseGrappleWindowFrames = 3;
    public Int32 CaterpillarWindowFrames = 10;
    public FP SinglePlayerBoostFillMultiplier = 3;

    [Header("Jumps")]
    public FP JumpFrames = 15;
    /// <summary>
    /// Works out to 2876 / 32 = 89.875.
    /// </summary>
    public FP JumpPower = (FP)2876 / 32;
    /// <summary>
    /// Works out to 200 / 32 = 6.25.
    /// </summary>
    public FP DoubleJumpPower = (FP)200 / 32;
    /// <summary>
    /// Works out to 1500 / 32 = 46.875.
    /// </summary>
    public FP WallJumpPower = (FP)1500 / 32;
    public FP WallJumpUpwardMotionRetainer = FP._0_50;
    public FP CaterpillarSpeedBoost = FP._5;

    [Header("Movement")]
    public FP SlopeVelocityInheritanceMultiplier = 16 / FP._10;
    public FP UpSlopeMultiplier = FP._1;
    public FP DownSlopeMultiplier = FP._1;
    public FP MinVelocityForRunTurn = 3;
    public FP VelocityForSuperSpeed = 37;
    /// <summary>
    /// Works out to 3125 / 100 = 31.25.
    /// </summary>
    public FP Gravity = (FP)3125 / 100;
    public FP MaxFallSpeed = 9999;
    [Space(10)]
    public FP MinVelocity = 1;
    public FP MinVelocityForTrip = 2;
    public FP SlopeSurfVerticalVelocityThreshold = FP._0_50;
    public Int32 SlopeSurfCooldown = 90;

    [Header("General Events")]
    public Int32 FramesToGetBigAir = 720;
    public Int32 AllowedGrappleSwingForBigAir = 2;
  }
}
