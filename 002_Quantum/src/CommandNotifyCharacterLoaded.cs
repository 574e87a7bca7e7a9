/*
 * Command sent when a character has loaded. If the entity is a StellarCharacter, it is disabled
 * when flagged StartDisabled, and an OnCharacterLoaded event is raised.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandNotifyCharacterLoaded : BaseCommand
  {
    public EntityRef CharacterEntity;
    public int CharacterID;
    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref this.CharacterEntity);
      stream.Serialize(ref this.CharacterID);
    }

    /// <summary>
    /// Entities that are not characters are ignored and raise no event. A character without a
    /// GameEntity still raises the event but is not disabled.
    /// </summary>
    public unsafe override void Execute(Frame frame)
    {
      if (EntityUtils.TryGetStellarCharacter(frame, this.CharacterEntity, out StellarCharacter* character) == true)
      {
        //Disable if needed
        if (character->StartDisabled && EntityUtils.TryGetGameEntity(frame, this.CharacterEntity, out GameEntity* gameEntity) == true)
        {
          gameEntity->Disable(frame);
        }

        //Add event
        frame.Events.OnCharacterLoaded(this.CharacterEntity);
      }
    }
  }
}
