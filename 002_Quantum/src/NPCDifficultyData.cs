/*
 * Serializable inspector data for one NPC difficulty level: an integer ID plus dodge, speed,
 * unfreeze and tackle values. It carries no logic; TackleChance and TackleCooldown default to 15
 * and UnfreezeSpeed to 2.
 */
namespace Quantum
{
    using Inspector;
    using Photon.Deterministic;

    [System.Serializable]
    public class NPCDifficultyData
    {
        [Tooltip("The ID of the difficulty")]
        public int ID = 0;
        [Tooltip("The chance for the a npc on the difficulty to dodge an item")]
        public int DodgeChance = 0;
        [Tooltip("MaxSpeed if 0 will be unlmited")]
        public int MaxSpeed = 0;
        [Tooltip("Unfreeze spam speed, frames btween inputs")]
        public int UnfreezeSpeed = 2;
        [Tooltip("The chance of a npc doing a tackle")]
        public int TackleChance = 15;
        [Tooltip("Cooldown after doing a tackle")]
        public int TackleCooldown = 15;
    }
}
