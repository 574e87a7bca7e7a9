/*
 * Names game-specific character variables by explicit number.
 */
namespace Quantum
{
  public enum SpeedRunnersCharacterVariable
  {
    /// <summary>
    /// Values are explicit and skip 3 and 14, so each member is identified by its number. A member
    /// added without a value takes the previous value plus one, for example 28 after
    /// LastValidDirectionForItemY.
    /// </summary>
    Alive                       = 0,
    HookHitPointX               = 1,
    HookHitPointY               = 2,
    HookHitDistance             = 4,
    EquipedItemID               = 5,
    ItemUses                    = 6,
    Boost                       = 7,
    IsBoostActive               = 8,
    IsSliding                   = 9,
    InviciDrillFrames           = 10,
    FreezeFrames                = 11,
    HookCooldownFrames          = 12,
    SlideCooldownFrames         = 13,
    IsJumping                   = 15,
    JumpPower                   = 16,
    IgnoreSlideMinVelocity      = 17,
    Rank                        = 18,
    TriggeredInstantJump        = 19,
    ItemPowerCharged            = 20,
    ItemPowerIncrease           = 21,
    PulledByHook                = 22,
    LastItemUsed                = 23,
    IsItemUseActive             = 24,
    FacingDirectionOnItemUse    = 25,
    LastValidDirectionForItemX  = 26,
    LastValidDirectionForItemY  = 27,
  }
}
