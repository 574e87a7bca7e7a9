namespace Quantum
{
  using Photon.Deterministic;

  public class CommandFinishCharacterLoading : BaseCommand
  {
    public override void Serialize(BitStream stream)
    {
    }

    /// <summary>
    /// The event fires first, then the flag is set, then the game mode is told, so the game mode
    /// sees LoadingFinished true.
    /// </summary>
    public unsafe override void Execute(Frame frame)
    {
      //Send event to declare this game loaded
      frame.Events.OnLoadingFinished(frame);

      //Update loading finished state
      frame.Global->LoadingFinished = true;

      //Get gamemode
      if (frame.SimulationConfig.TryGetGameMode(frame, out BaseGameMode gameMode) == true)
      {
        gameMode.OnLoadingFinished(frame);
      }
    }
  }
}
