using Photon.Deterministic;
namespace Quantum
{
    public class SpawnUtils
    {
        #region Spawn Entity

        /// <summary>
        /// Spawns a player character.
        /// </summary>
        /// <param name="frame">Current frame.</param>
        /// <param name="characterSpawnData">Spawn information for the starting character.</param>
        /// <param name="playerRef">Player's Photon Reference.</param>
        /// <param name="spawnPosition">Spawn position.</param>
        /// <param name="facingDirection">Spawn's initial facing direction.</param>
        /// <param name="startDisabled">If true, spawn with a disabled character state starter.</param>
        /// <param name="partnerCharacterIndex">Index of playerRef that this character belongs.</param>
        /// <param name="npcIndex">If this character is being spawned with a NPC as the ref, then it gets the index of the NPC as well.</param>
        /// <returns>Character Entity Reference.</returns>
        public static unsafe EntityRef SpawnCharacter(Frame frame, CharacterSpawnData characterSpawnData, PlayerRef playerRef, FPVector2 spawnPosition, int facingDirection, bool startDisabled, int partnerCharacterIndex = 0, int npcIndex = 0)
        {
            // Returns None without spawning when the character ID has no entity data.
            GameEntityData gameEntityData = frame.SimulationConfig.GetCharacterGameEntityData(frame, characterSpawnData.CharacterID);
            if (gameEntityData == null)
            {
                return EntityRef.None;
            }

            // Create character prototype.
            EntityRef entity = gameEntityData.Spawn(frame, characterSpawnData.Costume);

            // Get spawn information from current spawnpoint.
            if (spawnPosition == default && partnerCharacterIndex == 0)
            {
                // Get default spawn point from Config.
                string spawnpointID = frame.RuntimeConfig.DefaultSpawnPointID;
                HashString spawnpointHash = new HashString(spawnpointID);

                // Get Spawn Data.
                TryGetSpawnPoint(frame, spawnpointHash, characterSpawnData.SpawnOrder, true, out spawnPosition, out int spawnFacingDirection);
                if (facingDirection == -1)
                {
                    facingDirection = spawnFacingDirection;
                }
            }

            // Set default starting character position.
            if (EntityUtils.TryGetTransform(frame, entity, out Transform2D* transform))
            {
                transform->Position = spawnPosition;
                transform->Rotation = FP._0;
            }

            // Stays null when no PlayerManager is found for the player or NPC, and it is later
            // dereferenced for the PlayerID.
            PlayerManager* player = null;

            // Set default character facing direction.
            if (EntityUtils.TryGetGameEntity(frame, entity, out GameEntity* gameEntity))
            {
                gameEntity->UpdateFacingDirection(frame, gameEntity, facingDirection);

                gameEntity->CostumeIndex = characterSpawnData.Costume;

                // Player characters are owned by their PlayerManager entity. NPCs look it up by
                // npcIndex instead.
                if (playerRef != PlayerRef.None)
                {
                    if (PlayerManager.TryFind(frame, playerRef, out player, out EntityRef playerEntityRef))
                    {
                        gameEntity->Owner = playerEntityRef;
                    }
                }
                else
                {
                    if (PlayerManager.TryFind(frame, npcIndex, out player, out EntityRef npcEntityRef))
                    {
                        gameEntity->Owner = npcEntityRef;
                    }
                }
            }

            // Initialize character state.
            if (EntityUtils.TryGetStellarCharacter(frame, entity, out StellarCharacter* stellarCharacter))
            {
                stellarCharacter->PlayerID = player->GetPlayerID();
                stellarCharacter->PlayerRef = playerRef;
                stellarCharacter->PartnerCharacterIndex = partnerCharacterIndex;
                stellarCharacter->CharacterID = characterSpawnData.CharacterID.Hash;
                stellarCharacter->Nickname = characterSpawnData.Nickname;
                stellarCharacter->SpawnOrder = characterSpawnData.SpawnOrder;
                stellarCharacter->StartDisabled = startDisabled;
                stellarCharacter->InitializeCharacter(frame);
            }

            // Set default team to prototype.
            if (frame.RuntimeConfig.MatchRules.TeamsActive)
            {
                Teams teams = new Teams { 
                    TeamIndex = characterSpawnData.TeamIndex
                };
                frame.Set(entity, teams);
            }

            // Notify Character's GameMode that it has spawned.
            if (frame.SimulationConfig.TryGetGameMode(frame, out BaseGameMode gameMode))
            {
                gameMode.OnCharacterSpawn(frame, entity, characterSpawnData);
            }

            // Initialize Character's Camera Target.
            if (EntityUtils.TryGetCameraTarget(frame, entity, out CameraTarget* cameraTarget))
            {
                cameraTarget->OnInit(frame, entity);
            }

            return entity;
        }

        /// <summary>
        /// Spawns a GameEntity on the map.
        /// </summary>
        /// <param name="frame">Current frame.</param>
        /// <param name="gameEntityData">Game Entity Data used to spawn entity.</param>
        /// <param name="spawnerEntity">Entity that is spawning the gameEntity.</param>
        /// <param name="position">Spawn position</param>
        /// <param name="positionRelativeToSpawner">If true, the spawned entity's position will be relative to the spawnerEntity's position.</param>
        /// <param name="costumeIndex">Index of the costume that should be applied to the spawned entity.</param>
        /// <returns>Spawned entity reference.</returns>
        public static unsafe EntityRef SpawnEntity(Frame frame, GameEntityData gameEntityData, GameEntity* spawnerEntity, FPVector2 position, bool positionRelativeToSpawner, int costumeIndex)
        {
            return SpawnEntity(frame, gameEntityData, spawnerEntity, position, positionRelativeToSpawner, costumeIndex, null);
        }

        /// <summary>
        /// Spawns a GameEntity on the map.
        /// </summary>
        /// <param name="frame">Current frame.</param>
        /// <param name="gameEntityData">Game Entity Data used to spawn entity.</param>
        /// <param name="spawnerEntity">Entity that is spawning the gameEntity.</param>
        /// <param name="position">Spawn position</param>
        /// <param name="positionRelativeToSpawner">If true, the spawned entity's position will be relative to the spawnerEntity's position.</param>
        /// <param name="costumeIndex">Index of the costume that should be applied to the spawned entity.</param>
        /// <param name="spawnedEntityIndexOutput">If provided, saves to this variable the index of the spawned entity.</param>
        /// <returns>Spawned entity reference.</returns>
        public static unsafe EntityRef SpawnEntity(Frame frame, GameEntityData gameEntityData, GameEntity* spawnerEntity, FPVector2 position, bool positionRelativeToSpawner, int costumeIndex, EntityVariable spawnedEntityIndexOutput)
        {
            // Ownership is written before positioning, so the relative position below resolves
            // against the spawner.
            EntityRef entity = gameEntityData.Spawn(frame, costumeIndex);

            CachedEntityData spawnedEntityData = CachedEntityData.Create(frame, entity);

            // Setup spawnedEntity ownership.
            spawnerEntity->LastSpawned = entity;
            spawnedEntityData.GameEntity->Owner = spawnerEntity->Entity;
            // OriginalOwner is recorded alongside Owner and set to the same spawner here.
            spawnedEntityData.GameEntity->OriginalOwner = spawnerEntity->Entity;

            // Set Spawned Entity Index Output.
            if (spawnedEntityIndexOutput != null)
            {
                // The spawned entity's index is stored in a variable on the spawner entity, not on
                // the new entity.
                CachedEntityData spawnerEntityData = CachedEntityData.Create(frame, spawnerEntity->Entity);
                spawnedEntityIndexOutput.SetValue(frame, spawnerEntityData, entity.Index);
            }

            // Position is the localPosition of the owner plus the local position of the GameEntity.
            if (positionRelativeToSpawner && EntityUtils.TryGetTransform(frame, spawnerEntity->Entity, out Transform2D* transform))
            {
                spawnedEntityData.Transform->Position = MathUtils.LocalToWorldPoint(frame, spawnerEntity->Entity, transform, position);
            }
            else
            {
                spawnedEntityData.Transform->Position = position;
            }

            // If owner has team, give the same team to the spawned entity.
            if (EntityUtils.TryGetTeams(frame, spawnerEntity->Entity, out Teams* teams))
            {
                Teams teams2 = new Teams
                {
                    TeamIndex = teams->TeamIndex
                };
                frame.Set<Teams>(spawnedEntityData.Entity, teams2);
            }
            
            return spawnedEntityData.Entity;
        }

        /// <summary>
        /// Spawns a GameEntity on the map without an owner. This entity cannot have scripts.
        /// </summary>
        /// <param name="frame">Current frame.</param>
        /// <param name="gameEntityData">Game Entity Data used to spawn entity.</param>
        /// <param name="position">Spawn position</param>
        /// <param name="costumeIndex">Index of the costume that should be applied to the spawned entity.</param>
        /// <returns>Spawned entity reference.</returns>
        public static unsafe EntityRef SpawnEntity(Frame frame, GameEntityData gameEntityData, FPVector2 position, int costumeIndex)
        {
            EntityRef entity = gameEntityData.Spawn(frame, costumeIndex);

            CachedEntityData spawnedEntityData = CachedEntityData.Create(frame, entity);

            // Setup spawnedEntity ownership.
            spawnedEntityData.GameEntity->Owner = EntityRef.None;
            spawnedEntityData.GameEntity->OriginalOwner = EntityRef.None;

            spawnedEntityData.Transform->Position = position;

            return spawnedEntityData.Entity;
        }

        /// <summary>
        /// Spawns a NPC character.
        /// </summary>
        /// <param name="frame">Current frame.</param>
        /// <param name="characterSpawnData">Character info of the NPC's.</param>
        /// <param name="spawnPosition">Spawn position.</param>
        /// <param name="facingDirection">Spawn's initial facing direction</param>
        /// <param name="startDisabled">If true, spawn with a disabled character state starter.</param>
        /// <param name="npcID">The ID of the NPC, from -1 to -4.</param>
        /// <returns>Character Entity Reference.</returns>
        public static unsafe EntityRef SpawnNPC(Frame frame, CharacterSpawnData characterSpawnData, FPVector2 spawnPosition, int facingDirection, bool startDisabled, int npcID)
        {
            // The NPC's PlayerManager must exist before SpawnCharacter, which looks it up by npcID
            // to set the owner and PlayerID.
            PlayerManager.Create(frame, npcID);

            // Spawn NPC character with npcID as the PlayerRef.
            EntityRef entity = SpawnCharacter(frame, characterSpawnData, PlayerRef.None, spawnPosition, facingDirection, startDisabled, 0, npcID);
            if (entity == EntityRef.None)
            {
                return EntityRef.None;
            }

            // Set default character facing direction.
            if (EntityUtils.TryGetGameEntity(frame, entity, out GameEntity* gameEntity))
            {
                // This reads back the facing the character actually got, which may have come from
                // the spawn point.
                facingDirection = gameEntity->FacingDirection;
            }

            // Initialize StellarNPC component.
            StellarNPC stellarNPC = new StellarNPC();
            // Difficulty is applied before the component is attached. The set result is not
            // checked.
            stellarNPC.Initialize(frame, entity, characterSpawnData.Difficulty);

            SetResult setResult = frame.Set(entity, stellarNPC);

            return entity;
        }

        #endregion

        #region Get Spawn Point

        /// <summary>
        /// Tries to get current SpawnPoint data from GameMode, if there is querying a player (LocalPlayerRef.None).
        /// </summary>
        /// <param name="frame">Current frame.</param>
        /// <param name="spawnPointID">Current spawn point Hash.</param>
        /// <param name="adjustedToFloor">If true, the spawnPosition will be adjusted to the closest floor position if necessary.</param>
        /// <param name="spawnPosition">Current position.</param>
        /// <param name="facingDirection">Current facing direction.</param>
        /// <returns>True if the Gamemode returns the spawn point.</returns>
        public static bool TryGetSpawnPoint(Frame frame, HashString spawnPointID, bool adjustedToFloor, out FPVector2 spawnPosition, out int facingDirection)
        {
            // A spawnOrder of -1 is passed so the game mode picks the spawn point without a
            // specific character order.
            return TryGetSpawnPoint(frame, spawnPointID, -1, adjustedToFloor, out spawnPosition, out facingDirection);
        }

        /// <summary>
        /// Tries to get current SpawnPoint data from GameMode.
        /// </summary>
        /// <param name="frame">Current frame.</param>
        /// <param name="spawnPointID">Current spawn point Hash.</param>
        /// <param name="spawnOrder">Order of the character that is querying the spawn point, if -1, check if there's a player that could need the information.</param>
        /// <param name="adjustedToFloor">If true, the spawnPosition will be adjusted to the closest floor position if necessary.</param>
        /// <param name="spawnPosition">Current position.</param>
        /// <param name="facingDirection">Current facing direction.</param>
        /// <returns>True if the Gamemode returns the spawn point.</returns>
        public static bool TryGetSpawnPoint(Frame frame, HashString spawnPointID, int spawnOrder, bool adjustedToFloor, out FPVector2 spawnPosition, out int facingDirection)
        {
            // These defaults are what callers get when there is no game mode: position zero and
            // facing 1.
            spawnPosition = FPVector2.Zero;
            facingDirection = 1;

            if (frame.SimulationConfig.TryGetGameMode(frame, out BaseGameMode gameMode))
            {
                return gameMode.TryGetSpawnPoint(frame, spawnPointID, adjustedToFloor, out spawnPosition, out facingDirection, spawnOrder, false);
            }
            return false;
        }

        #endregion
    }
}
