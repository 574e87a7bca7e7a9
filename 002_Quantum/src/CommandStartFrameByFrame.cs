/*
 * Command that switches GameTimeManager into frame-by-frame mode. It has no payload, so Serialize
 * writes nothing.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandStartFrameByFrame : BaseCommand
  {
    public override void Execute(Frame frame)
    {
      GameTimeManager.StartFrameByFrame(frame);
    }

    public override void Serialize(BitStream stream)
    {

    }
  }
}
