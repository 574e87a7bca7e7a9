/*
 * Asset of per-surface tuning values: multipliers for drag, acceleration, speed, jump, dash and
 * animation; a planar force field and rotation; slope limits; and flags for stun, impact, dash,
 * collision, sliding and spawning.
 */
using Photon.Deterministic;
using System;
namespace Quantum
{
  [Serializable]
  public unsafe class SurfaceDef : Quantum.AssetObject
  {
    public FP dragMultiplier;
    public FP accelerationMultiplier;
    public FP speedMultiplier;
    public FP jumpMultiplier;
    public FPVector2 ForceField;
    public FP RotateAngle;
    public FPVector3 RotateAxis;
    /// <summary>
    /// Fields with initialisers start at neutral values: multipliers at 1, the stun threshold at 0,
    /// ChangeSpeed at 2, CanDash true and EffectID -1. All others start at zero or false.
    /// </summary>
    public FP SlideControlMultiplier = FP._1;
    public FP slopeLimit;
    public FP slopeFallFactor;
    public Boolean AutoJump;
    public FP StunAngleLimit;
    public Boolean StunOnContact;
    public Boolean ImpactOnContact;
    public FP StunImpactMultiplier = FP._1;
    public FP StunImpactThreshold = FP._0;
    public FP RunAnimationMultiplier = FP._1;
    public Boolean CanDash = true;
    public FP DashMultiplier = FP._1;
    public FP ChangeSpeed = FP._2;
    public Boolean IgnoreCollision;
    public Boolean IgnoreFlatSlide;
    public Boolean SpawnOnContact;
    public Boolean RecoverDash;
    public Int32 EffectID = -1;
    public Int32 ResetEffectID;
    public Int32 NormalType = 1;
  }
}
