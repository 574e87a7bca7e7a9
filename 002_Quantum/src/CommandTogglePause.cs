namespace Quantum
{
  using Photon.Deterministic;

  public class CommandTogglePause : BaseCommand
  {
    public bool PauseActive;

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref this.PauseActive);
    }

    public unsafe override void Execute(Frame frame)
    {
      // Pausing applies only offline; online the command is ignored so one peer cannot stop a
      // shared match.
      if (frame.RuntimeConfig.OnlineActive == false)
      {
        //Obtain Game Speed Manager
        if (GameTimeManager.TryFind(frame, out GameTimeManager* gameSpeedManager) == true)
        {
          //set it to paused and dont do anything else
          gameSpeedManager->Paused = this.PauseActive;
        }
      }
    }
  }
}
