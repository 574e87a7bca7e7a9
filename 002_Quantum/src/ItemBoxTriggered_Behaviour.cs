/*
 * Gives an item to the runner that enters an item box's trigger. A non-empty ForcedItem always
 * wins. Otherwise PickRandomItem makes a weighted random draw: the runner's rank picks the table,
 * the count of alive runners picks the weight column, and the game mode's blacklist removes
 * entries. GetBlacklistByGameMode builds the blacklist hash set, and GenerateSingleItemWeightArray
 * filters the chosen table and sorts it by weight. PickRandomItem then walks the cumulative
 * weights. In the Collectors game mode the box entity is destroyed after use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Quantum.Inspector;

namespace Quantum
{
    [Serializable]
    public class ItemBoxTriggered_Behaviour : StateBehaviour
    {
        /// <summary>
        /// Ties a game mode to item IDs that cannot be drawn in it; only the first entry matching a
        /// mode is used.
        /// </summary>
        [Serializable]
        public struct GameModeItemBlacklist
        {
            public HashString      GameModeID;
            public HashString[]    BlacklistedItems;
        }

        public GameModeItemBlacklist[] GameModeBlacklists = new GameModeItemBlacklist[0];

        /// <summary>
        /// Rank tables: rank 1 uses First, 2 uses Second, 3 uses Third, and any other rank,
        /// including 0 or 5 and up, uses Fourth.
        /// </summary>
        public ItemWeightInfo[] FirstPlayerProbabilities = new ItemWeightInfo[0];
        public ItemWeightInfo[] SecondPlayerProbabilities = new ItemWeightInfo[0];
        public ItemWeightInfo[] ThirdPlayerProbabilities = new ItemWeightInfo[0];
        public ItemWeightInfo[] FourthPlayerProbabilities = new ItemWeightInfo[0];

        // Reusable data struct for one-item weight
        public struct SingleItemWeightInfo
        {
            /// <summary>
            /// Holds an ID with the one weight already chosen for the current alive-player count.
            /// </summary>
            public HashString ID;
            public int Weight;
            
            public SingleItemWeightInfo(HashString id, int weight)
            {
                ID = id;
                Weight = weight;
            }
        }
        
        /// <summary>
        /// One row of a rank table. FourPlayersWeight serves 4 or more alive players and also 0.
        /// </summary>
        [Serializable]
        public struct ItemWeightInfo
        {
            public HashString ID;
            public int OnePlayerWeight;
            public int TwoPlayersWeight;
            public int ThreePlayersWeight;
            public int FourPlayersWeight;
        }
        
        protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {   
            if (!EntityUtils.TryGetTrigger(frame, targetEntityData.Entity, out Trigger* trigger)) return;
            
            // Requires a set entering entity that is a SpeedRunnersCharacter, and an ItemBox on
            // this entity.
            if (trigger->TriggerEnterEntity != EntityRef.None && 
                EntityUtils.TryGetSpeedRunnersCharacter(frame, trigger->TriggerEnterEntity, out SpeedRunnersCharacter* speedRunnersCharacter) &&
                EntityUtils.TryGetItemBox(frame, targetEntityData.Entity, out ItemBox* itemBox))
            {
                // Forced Item
                if (itemBox->ForcedItem.Length > 0)
                {
                    // ForcedItem is a string hashed here; the player count and random draw are
                    // skipped entirely.
                    speedRunnersCharacter->EquipItem(frame, HashString.StringToHash(itemBox->ForcedItem), false);
                }
                else // Item Probabilities
                {
                    // Get total players
                    var totalPlayers = 0;
                    // Only alive runners count, so the weight column shifts as runners are knocked
                    // out.
                    foreach (var playerCharacter in frame.Unsafe.GetComponentBlockIterator<SpeedRunnersCharacter>())
                    {
                        if (!playerCharacter.Component->Alive) continue;
                        totalPlayers++;
                    }

                    var selectedItem = PickRandomItem(frame, totalPlayers, speedRunnersCharacter->Rank);
                    // PickRandomItem returns 0 when nothing was chosen, and then no item is
                    // equipped.
                    if (selectedItem != 0)
                    {
                        speedRunnersCharacter->EquipItem(frame, selectedItem, false);
                    }
                }
                
                // This check is reached after either branch, so the box is destroyed in Collectors
                // even when no item was picked.
                if (frame.RuntimeConfig.MatchRules.GameMode == GameModeID.Collectors)
                {
                    // Destroy This entity if collectors
                    EntityUtils.DestroyEntity(frame, targetEntityData.Entity);
                }
            }
        }

        protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
        {
        }

        protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
        {
        }

        // Returns a new array containing only the items whose HashString is not in the input hashset and their respective weight
        private SingleItemWeightInfo[] GenerateSingleItemWeightArray(HashSet<int> blacklist, int totalPlayers, ItemWeightInfo[] originalArray) 
        {
            // A new list is built on each call, so the configured arrays themselves are never
            // reordered.
            List<SingleItemWeightInfo> sortedList = new List<SingleItemWeightInfo>();
            
            for (int i = 0; i < originalArray.Length; i++)
            {
                int weight = 0;
                
                // Blacklisted IDs are dropped completely rather than kept with weight 0.
                if (!blacklist.Contains(originalArray[i].ID.Hash))
                {
                    // Determine weight based on total players
                    switch (totalPlayers)
                    {
                        case 1:
                            weight = originalArray[i].OnePlayerWeight;
                            break;

                        case 2:
                            weight = originalArray[i].TwoPlayersWeight;
                            break;

                        case 3:
                            weight = originalArray[i].ThreePlayersWeight;
                            break;
                        
                        default:
                            weight = originalArray[i].FourPlayersWeight;
                            break;
                    }
                    
                    SingleItemWeightInfo item = new SingleItemWeightInfo(originalArray[i].ID, weight);
                    
                    // Insert item in sorted order
                    if (sortedList.Count == 0)
                    {
                        // Empty list, just add item
                        sortedList.Add(item);
                    }
                    else
                    {
                        // Loop through list to find spot to insert
                        bool inserted = false;
                        
                        for (int j = 0; j < sortedList.Count; j++)
                        {
                            // Found spot to insert, right before smaller number
                            if (sortedList[j].Weight <= weight)
                            {
                                sortedList.Insert(j, item);
                                inserted = true;
                                break;
                            }
                        }

                        // If item weight is smaller than all others, insert at the end
                        if (!inserted)
                        {
                            // Reached only when the new weight is smaller than every weight
                            // already in the list.
                            sortedList.Add(item);
                        }
                    }
                }
            }
    
            // The result is in descending weight order, with any zero-weight entries at the end.
            return sortedList.ToArray();
        }
        
        // Item Probability is defined per rank, higher rank has better items
        private int PickRandomItem(Frame frame, int totalPlayers, int rank) 
        {
            SingleItemWeightInfo[] itemWeightArray = null;
            
            // Get blacklist based on gamemode
            var blacklist = GetBlacklistByGameMode(frame.RuntimeConfig.MatchRules.GameMode);
            
            // Rank picks the source table, while totalPlayers picks the column inside
            // GenerateSingleItemWeightArray.
            switch (rank)
            {
                case 1:
                    itemWeightArray = GenerateSingleItemWeightArray(blacklist, totalPlayers, FirstPlayerProbabilities);
                    break;

                case 2:
                    itemWeightArray = GenerateSingleItemWeightArray(blacklist, totalPlayers, SecondPlayerProbabilities);
                    break;
                
                case 3:
                    itemWeightArray = GenerateSingleItemWeightArray(blacklist, totalPlayers, ThirdPlayerProbabilities);
                    break;
                
                default:
                    itemWeightArray = GenerateSingleItemWeightArray(blacklist, totalPlayers, FourthPlayerProbabilities);
                    break;
                
            }
              
            // Get total weight
            int totalWeight = 0;
            // Sums the filtered weights; this total is the upper bound of the draw.
            for (int i = 0; i < itemWeightArray.Length; i++)
            {
                totalWeight += itemWeightArray[i].Weight;
            }

            // Example with sorted weights 10 and 5 (total 15): a draw up to 10 selects the first
            // item, and 11 to 15 the second.
            int rndValue = MathUtils.Random(frame, 0, totalWeight);
            
            // LOOP version
            totalWeight = 0;
            
            for (int j = 0; j < itemWeightArray.Length; j++)
            {
                SingleItemWeightInfo currentItem = itemWeightArray[j];

                // Zero-weight entries are skipped, so even a draw of 0 lands on the first entry
                // with a nonzero weight.
                if (currentItem.Weight == 0) continue;

                totalWeight += currentItem.Weight;
                    
                if (rndValue <= totalWeight)
                {
                    return currentItem.ID.Hash;
                }
            }

            // Reached when the table is empty after filtering, every weight is 0, or the draw is
            // above the total; 0 is the caller's "no item" value.
            return 0;
        }

        // Returns a reference to the item blacklist associated with the input game mode
        private HashSet<int> GetBlacklistByGameMode(HashString gameModeID)
        {
            // The same set is returned on every path, filled only when an entry for the game mode
            // exists.
            HashSet<int> emptyBlacklist = new HashSet<int>();
                
            if ((this.GameModeBlacklists == null) || (this.GameModeBlacklists.Length == 0))
            {
                return emptyBlacklist;
            }
            
            for (int i = 0; i < GameModeBlacklists.Length; i++)
            {
                // Found blacklist associated with gameModeID
                if (GameModeBlacklists[i].GameModeID == gameModeID)
                {
                    for (int j = 0; j < GameModeBlacklists[i].BlacklistedItems.Length; j++)
                    {
                        emptyBlacklist.Add(GameModeBlacklists[i].BlacklistedItems[j].Hash);
                    }
                    
                    return emptyBlacklist;
                }
            }

            // Did not find blacklist associated with gameModeID, return with empty set
            return emptyBlacklist;
        }
    }
}
