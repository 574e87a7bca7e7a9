/*
 * Spawns a player's character from a spawn description sent over the network. Plain fields are
 * serialized directly, while CharacterSpawnData travels as a string through Utils.ObjectToString
 * and StringToObject. Execute rejects undefined characters and players without runtime data, then
 * passes everything to SpawnUtils.SpawnCharacter.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using System;

  [Serializable]
  public class CharacterSpawnData
  {
    public HashString CharacterID;
    public int Costume;
    public int SpawnOrder;
    public int TeamIndex;
    public bool RandomSelection;
    public string Nickname;
    public int Difficulty;
  }

  public class CommandSpawnPlayerCharacter : BaseCommand
  {
    public PlayerRef PlayerRef;
    
    public FPVector2 SpawnPosition;

    public int FacingDirection = -1;
    public CharacterSpawnData CharacterSpawnData = new();
    public bool StartDisabled;
    public int PartnerCharacterIndex;

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref this.PlayerRef);
      stream.Serialize(ref this.SpawnPosition);
      stream.Serialize(ref this.FacingDirection);
      stream.Serialize(ref this.StartDisabled);
      stream.Serialize(ref this.PartnerCharacterIndex);
      // The string payload comes after the plain fields, so both the writing and reading sides
      // depend on this field order.
      if (stream.Writing)
        stream.WriteString(Utils.ObjectToString(this.CharacterSpawnData));
      else if (stream.Reading)
        this.CharacterSpawnData = Utils.StringToObject<CharacterSpawnData>(stream.ReadString());
    }

    public override void Execute(Frame frame)
    {
      // The spawn description's CharacterID is compared with the hash of CharacterID.Undefined. A
      // description left undefined is logged and dropped.
      if (this.CharacterSpawnData.CharacterID == CharacterID.Undefined.Hash)
      {
        Log.Error("Tried to spawn an undefined character");
        return;
      }

      RuntimePlayer playerData = frame.GetPlayerData(this.PlayerRef);

      // A player ref with no runtime data is logged, and nothing is spawned.
      if (playerData == null)
      {
        Log.Error("No player data found for player ref " + this.PlayerRef);
        return;
      }

      //Spawn the character
      SpawnUtils.SpawnCharacter(frame, this.CharacterSpawnData, this.PlayerRef, this.SpawnPosition, this.FacingDirection, this.StartDisabled, this.PartnerCharacterIndex);
    }
  }
}
