/*
 * Spawns the game entity described by the referenced asset; an unresolved asset reference makes
 * the command do nothing.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandSpawnGameEntity : BaseCommand
  {
    public AssetRefGameEntityData GameEntityDataRef;

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref GameEntityDataRef);
    }

    public override void Execute(Frame frame)
    {
      if (frame.TryFindAsset(GameEntityDataRef, out GameEntityData gameEntityData))
      {
        gameEntityData.Spawn(frame, 0);
      }
    }
  }
}
