/*
 * Command that leaves frame-by-frame mode through GameTimeManager. It has no payload, so Serialize
 * writes nothing.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandStopFrameByFrame : BaseCommand
  {
    public override void Execute(Frame frame)
    {
      GameTimeManager.StopFrameByFrame(frame);
    }

    public override void Serialize(BitStream stream)
    {

    }
  }
}
