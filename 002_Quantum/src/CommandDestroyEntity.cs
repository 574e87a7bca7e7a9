/*
 * Command carrying one entity reference, which it hands to EntityUtils.DestroyEntity when
 * executed.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandDestroyEntity : BaseCommand
  {
    public EntityRef Entity;

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref this.Entity);
    }

    public override void Execute(Frame frame)
    {
      EntityUtils.DestroyEntity(frame, this.Entity);
    }
  }
}
