/*
 * Spawns one NPC from the command's spawn data at a given position and facing. It then attaches a
 * newly initialized SpeedRunnersNPC component and marks its PlayerStats as an NPC. The four plain
 * fields are serialized first, and CharacterSpawnData travels as a string.
 */
using Photon.Deterministic;

namespace Quantum
{
    public class CommandSpawnNPC : BaseCommand
    {
        public int NPCID;
        public FPVector2 SpawnPosition; 
        /// <summary>
        /// FacingDirection stays -1 when the sender does not set it.
        /// </summary>
        public int FacingDirection = -1;

        public bool StartDisabled;
        public CharacterSpawnData CharacterSpawnData = new CharacterSpawnData();
        
        public override void Serialize(BitStream stream)
        {
            stream.Serialize(ref NPCID);
            stream.Serialize(ref SpawnPosition);
            stream.Serialize(ref FacingDirection);
            stream.Serialize(ref StartDisabled);

            // The spawn data is turned into a string on write and rebuilt from a string on read,
            // so both sides must convert it the same way, and this step must stay after the four
            // plain fields.
            if (stream.Writing)
            {
                stream.WriteString(Utils.ObjectToString(CharacterSpawnData));
            }
            else if (stream.Reading)
            {
                CharacterSpawnData = Utils.StringToObject<CharacterSpawnData>(stream.ReadString());
            }
        }

        public override unsafe void Execute(Frame frame)
        {
            // An Undefined character ID is rejected with an error log before anything is spawned.
            if (CharacterSpawnData.CharacterID == CharacterID.Undefined)
            {
                Log.Error("Tried to spawn an undefined character");
                return;
            }
           
            var entity = SpawnUtils.SpawnNPC(frame, CharacterSpawnData, SpawnPosition, FacingDirection,StartDisabled, NPCID);

            // When SpawnNPC returns EntityRef.None, nothing was created, so the NPC component and
            // the stats flag are both skipped.
            if (entity != EntityRef.None)
            {
                var npc = new SpeedRunnersNPC();
                npc.Initialize(frame, entity, FacingDirection);
                frame.Set(entity, npc);
                
                // IsNPC is set only when the spawned entity has PlayerStats; otherwise the NPC
                // component is attached without it.
                if (EntityUtils.TryGetPlayerStats(frame, entity, out PlayerStats* playerStats))
                {
                    playerStats->IsNPC = true;
                }
            }
        }
    }
}
