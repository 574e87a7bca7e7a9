/*
 * Serialized command that destroys the referenced entity through the shared entity utilities when
 * executed.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandDespawnEntity : BaseCommand
  {
    public EntityRef EntityRef;

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref EntityRef);
    }

    public override void Execute(Frame frame)
    {
      EntityUtils.DestroyEntity(frame, this.EntityRef);
    }
  }
}
