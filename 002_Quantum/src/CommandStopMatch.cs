/*
 * Command with no payload that clears the global LoadingFinished flag, but only when a
 * GameTimeManager is found in the frame.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandStopMatch : BaseCommand
  {
    

    public override void Serialize(BitStream stream)
    {
    }

    public unsafe override void Execute(Frame frame)
    {
      if (GameTimeManager.TryFind(frame, out GameTimeManager* gameTimeManager) == true)
      {
        frame.Global->LoadingFinished = false;
      }
    }
  }
}
