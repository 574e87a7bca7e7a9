/*
 * Removes a player entity on command: the active game mode, if any, first handles it as a
 * knockout, and then the entity is destroyed.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandDeletePlayerEntity : BaseCommand
  {
    public EntityRef Entity;

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref Entity);
    }

    public override void Execute(Frame frame)
    {
      BaseGameMode gameMode;
      if (frame.SimulationConfig.TryGetGameMode(frame, out gameMode))
      {
        gameMode.OnCharacterKnockOut(frame, Entity);
      }

      EntityUtils.DestroyEntity(frame, Entity);
    }
  }
}
