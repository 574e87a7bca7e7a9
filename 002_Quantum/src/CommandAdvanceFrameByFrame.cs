/*
 * Command that asks GameTimeManager to advance one step in frame-by-frame mode. It has no payload,
 * so Serialize writes nothing.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandAdvanceFrameByFrame : BaseCommand
  {
    public override void Execute(Frame frame)
    {
      GameTimeManager.AdvanceFrameByFrame(frame);
    }

    public override void Serialize(BitStream stream)
    {

    }
  }
}
