/*
 * Command that removes a game speed modifier from GameTimeManager by its integer ID, which is the
 * only value it serializes.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandRemoveGameSpeedModifier : BaseCommand 
  {
    public int ModifierID;

    public override void Execute(Frame frame)
    {
      GameTimeManager.RemoveSpeedModifier(frame, this.ModifierID);
    }

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref this.ModifierID);
    }
  }
}
