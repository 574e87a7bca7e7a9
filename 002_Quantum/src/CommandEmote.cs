/*
 * Input command that carries a player entity and an emote ID. Serialize writes both fields in a
 * fixed order for every peer, and Execute forwards them with the sending player to the UseEmote
 * signal.
 */
using Photon.Deterministic;

namespace Quantum
{
  public class CommandEmote : DeterministicCommand
  {
    public EntityRef fgEntity;
    public int emoteID;

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref fgEntity);
      stream.Serialize(ref emoteID);
    }

    public void Execute(Frame f, PlayerRef player)
    {
      f.Signals.UseEmote(fgEntity, player, emoteID);
    }
  }
}
