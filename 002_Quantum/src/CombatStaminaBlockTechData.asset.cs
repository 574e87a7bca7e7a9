/*
 * Variable selectors for combat subsystems: stamina, stocks, charge, block, tech, directional
 * influence and damage.
 */
using Photon.Deterministic;

namespace Quantum
{
  public enum CombatStaminaVariable
  {
    /// <summary>
    /// Every enum in this file numbers its members by position from 0, so reordering them changes
    /// the value each one stands for.
    /// </summary>
    Stamina,
    ExtraDamageForKnockback,
    ExtraDamageForKnockbackFrames
  }
  
  public enum CombatStocksVariable
  {
    Stocks,
  }
  
  
  public enum CombatChargeVariable
  {
    UseChargeMultiplier,
    ChargeAttackMultiplierID,
    ChargeAttackPower
  }

  public enum CombatBlockVariable
  {
    Blocking,
    BlockFrames,
    BlockStamina,
    PerfectBlockLockFrames,
    PerfectBlockBufferFrames
  }

  public enum CombatTechVariable
  {
    DetectTechLock,
    TechLockFrames,
    TechBufferFrames
  }

  public enum CombatDIVariable
  {
    CalculateDI,
    DIAngle,
    SDI_X,
    SDI_Y,
    TriggeredSDIs,
  }

  public enum CombatDamageVariable
  {
    Damage
  }
}
