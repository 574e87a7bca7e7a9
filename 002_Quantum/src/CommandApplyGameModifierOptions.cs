/*
 * Applies practice options to the simulation. It replaces the practice game speed modifier, then
 * sets infinite boost on every SpeedRunnersCharacter and tops up their boost when it is on.
 */
using Photon.Deterministic;
namespace Quantum
{
  public class CommandApplyGameModifierOptions : BaseCommand
  {
    public FP GameSpeed;
    public bool IsInfiniteBoostActive;
    public bool IsPersonalBestGhostActive;

    public override unsafe void Execute(Frame frame)
    {
      HashString modifierID = new HashString("PracticeGameSpeed");
      // Removing first keeps repeated commands from stacking modifiers; a speed of exactly 1
      // leaves no modifier at all.
      GameTimeManager.RemoveSpeedModifier(frame, modifierID.Hash);
      if (GameSpeed != ((FP)1))
      {
        GameSpeedModifier gameSpeedModifier = new GameSpeedModifier()
        {
          ID = modifierID,
          Multiplier = GameSpeed,
          AlterSimulation = false,
          AlterEngine = true
        };
        GameTimeManager.AddSpeedModifier(frame, gameSpeedModifier);
      }

      var iter = frame.Filter<SpeedRunnersCharacter>();
      while (iter.NextUnsafe(out EntityRef e, out SpeedRunnersCharacter* speedRunnersCharacter))
      {
        speedRunnersCharacter->HasInfiniteBoost = IsInfiniteBoostActive;
        if (IsInfiniteBoostActive)
        {
          speedRunnersCharacter->AddBoost(frame, 9999);
        }
      }
    }

    /// <summary>
    /// The field order here defines the serialized layout, so both ends must read and write in this
    /// same order.
    /// </summary>
    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref IsInfiniteBoostActive);
      stream.Serialize(ref GameSpeed);
      stream.Serialize(ref IsPersonalBestGhostActive);
    }
  }
}
