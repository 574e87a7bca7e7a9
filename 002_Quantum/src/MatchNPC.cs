/*
 * Serializable holder for a list of NPC spawn data, empty by default.
 */
using System;
using System.Collections.Generic;

namespace Quantum
{
    [Serializable]
    public class MatchNPC
    {
        public List<CharacterSpawnData> StartNPC = new List<CharacterSpawnData>();
    }
}
