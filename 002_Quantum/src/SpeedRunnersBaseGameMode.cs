namespace Quantum
{
    using Photon.Deterministic;
    using System.Collections.Generic;
    using Quantum.Collections;
    using Quantum.Inspector;
    
    /// <summary>
    /// Handles all the racing rules for the game
    /// </summary>
    [System.Serializable]
    public unsafe class SpeedRunnersBaseGameMode : BaseGameMode
    {
       
        public bool BlastzoneActive;
        
        public bool CheckpointsActive;
        
        /// <summary>
        /// The amount of frames the initial timer will be active. It can be changed by items
        /// </summary>
        public int InitialTimerFrames = 30;
        
        public bool UseInitialTimer;
        
        [HeaderAttribute("States")]
        public HashString EntranceState = new HashString("Entrance");
        
        public HashString IdleState = new HashString("Idle");
        
        public HashString RespawnState = new HashString("Respawn");
        /// <summary>
        /// The maximum width that the respawn will take
        /// </summary>
        public FP TotalRespawnLength = 6;
        /// <summary>
        /// The minimum distance between two adjacent respawns
        /// </summary>
        public FP MinRespawnSpacing = FP._1;

        /// <summary>
        /// Tries to find an entity that has the /<see cref="InitialWaitTimer"/>/ component
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="initialWaitTimer">If a valid /<see cref="InitialWaitTimer"/>/ was found, it will be assigned to this variable. Otherwise it will be null</param>
        public static bool TryFindInitialWaitTimer(Frame frame, out InitialWaitTimer* initialWaitTimer)
        {
            // Only the first InitialWaitTimer the filter yields is used; a level is expected to
            // hold at most one.
            var filter = frame.Filter<InitialWaitTimer>();
            EntityRef entityRef;
            if (filter.NextUnsafe(out entityRef, out initialWaitTimer))
            {
                return true;
            }
        
            return false;
        }
        
        /// <summary>
        /// Starts the initial game timer. This will be removed during gameplay
        /// </summary>
        /// <param name="frame">The current game frame</param>
        public void StartInitialTimer(Frame frame)
        {
            // With the timer disabled, OnLoadingFinished creates no InitialWaitTimer entity, so
            // there is nothing to start.
            if (!UseInitialTimer)
            {
                return;
            }

            InitialWaitTimer* initialWaitTimer;
            if (TryFindInitialWaitTimer(frame, out initialWaitTimer))
            {
                // Counting only begins once the state is InCountdown; before that
                // UpdateInitialCountdown still ticks the frames but never marks the timer
                // Finished.
                initialWaitTimer->State = InitialWaitTimerState.InCountdown;
            }
        }
    
        /// <summary>
        /// Get whether the initial/entrance countdown has reached zero or not
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <returns>Whether the initial countdown is finished or not</returns>
        public bool IsInitialCountdownFinished(Frame frame)
        {
            // Without the initial timer the countdown counts as already over, so callers are never
            // held back waiting for it.
            if (!UseInitialTimer)
            {
                return true; //we don't need to as we don't use the initial timer
            }

            InitialWaitTimer* initialWaitTimer;
            if (TryFindInitialWaitTimer(frame, out initialWaitTimer))
            {
                return FrameCountUtils.IsFrameCountDownComplete(initialWaitTimer->RemainingTimerFrames);
            }

            // The timer is enabled but its entity is missing, so this reports unfinished rather
            // than letting play start early.
            return false;
        }

        /// <summary>
        /// Updates the /<see cref="InitialWaitTimer"/>/ component, that has the remaining time for the initial countdown
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="justFinished">Out parameter that tells if the initial countdown finished just at this frame, so in this frame the state changed to /<see cref="InitialWaitTimerState"/>/.Finished</param>
        public void UpdateInitialCountdown(Frame frame, out bool justFinished)
        {
            // Set before any early return so callers always get a defined value, even when no
            // timer exists.
            justFinished = false;
            InitialWaitTimer* initialWaitTimer;
            if (TryFindInitialWaitTimer(frame, out initialWaitTimer))
            {
                // A finished timer is left alone, so justFinished is true on one frame only.
                if (initialWaitTimer->State == InitialWaitTimerState.Finished)
                {
                    return;
                }

                initialWaitTimer->RemainingTimerFrames = FrameCountUtils.UpdateFrameCountdown(frame, initialWaitTimer->RemainingTimerFrames);

                // The InCountdown check keeps a timer that was never started from jumping straight
                // to Finished when its frames run out.
                if(FrameCountUtils.IsFrameCountDownComplete(initialWaitTimer->RemainingTimerFrames) && initialWaitTimer->State == InitialWaitTimerState.InCountdown)
                {
                    initialWaitTimer->State = InitialWaitTimerState.Finished;
                    justFinished = true;
                }
            }
        }

        /// <summary>
        /// Called by GameController after asset loading
        /// </summary>
        /// <param name="frame">The current game frame</param>
        public override void OnLoadingFinished(Frame frame)
        {
            // The base setup runs first; everything below works on the characters it has prepared.
            base.OnLoadingFinished(frame);

            // Characters and NPCs stay disabled here; derived modes turn them back on when their
            // countdown ends.
            EnableCharacters(frame, false);
            DisableNPCs(frame);
            // create initial timer
            if (UseInitialTimer) 
            {
                EntityRef initialTimerEntityRef = frame.Create();
                InitialWaitTimer initialWaitTimer = new InitialWaitTimer
                {
                    RemainingTimerFrames = InitialTimerFrames
                };
        
                // The timer entity starts in its default state, so it waits for StartInitialTimer
                // before it counts down.
                frame.Set(initialTimerEntityRef, initialWaitTimer);
            }
        
            if (BlastzoneActive)
            {
                // The blastzone must exist before the UpdateBlastzone call at the end of this
                // method, or that call finds nothing.
                CreateBlastzone(frame);
            }

            if (CheckpointsActive)
            {
                // initialize the checkpoint manager and add every playable character to the ranking
                CheckpointManager* checkpointManager;
                if(CheckpointManager.TryFind(frame, out checkpointManager))
                {
                    // OnInit runs before the lists are resolved, so the checkpoint and ranking
                    // lists hold their initialised contents when read here.
                    checkpointManager->OnInit(frame);

                    QList<EntityRef> checkpoints;
                    QList<EntityRef> ranking;
                    if(frame.TryResolveList(checkpointManager->CheckpointList, out checkpoints) && frame.TryResolveList(checkpointManager->Ranking, out ranking))
                    {
                        // facingDirection and spawnPosition are overwritten on every pass and
                        // never read afterwards.
                        int facingDirection = 1;
                        FPVector2 spawnPosition = FPVector2.Zero;

                        List<EntityRef> playableCharacters = CharacterUtils.GetAllPlayableCharacters(frame);
                        foreach (EntityRef playableCharacter in playableCharacters)
                        {
                            SpeedRunnersCharacter* character;
                            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, playableCharacter, out character))
                            {
                                // The ranking is filled in the order the playable characters are
                                // listed; MovePlayersToRespawnPoints walks the players in this
                                // same order.
                                ranking.Add(playableCharacter);
                                character->Alive = true;
                                character->Laps = 0;
                            }

                            PhysicsBody* physicsBody;
                            if (EntityUtils.TryGetPhysicsBody(frame, playableCharacter, out physicsBody))
                            {
                                // Both flags are set so that falling off any edge, the top one
                                // included, counts as a blastzone hit.
                                physicsBody->DetectBlastzones = true;
                                physicsBody->DetectTopBlastzone = true;
                            }

                            GameEntity* gameEntity;
                            if (EntityUtils.TryGetGameEntity(frame, playableCharacter, out gameEntity))
                            {
                                facingDirection = gameEntity->FacingDirection;
                            }

                            Transform2D* transform;
                            if (EntityUtils.TryGetTransform(frame, playableCharacter, out transform))
                            {
                                spawnPosition = transform->Position;
                            }
                        }

                        // Passing true skips Combat.NotifyRespawn on this first placement.
                        MovePlayersToRespawnPoints(frame, true);
                    }
                }
            }
            else
            {
                List<EntityRef> playableCharacters = CharacterUtils.GetAllPlayableCharacters(frame);
                foreach (EntityRef playableCharacter in playableCharacters)
                {
                    SpeedRunnersCharacter* character;
                    if (EntityUtils.TryGetSpeedRunnersCharacter(frame, playableCharacter, out character))
                    {
                        character->Alive = true;
                        // Without checkpoints there is no race order, so every character starts
                        // tied at rank 1.
                        character->Rank = 1;
                    }
                }
            }

            FocusCamera(frame);
            UpdateBlastzone(frame);
            
            // destroy the AI volumes if a player is playing and not an NPC
            bool allCharactersAreAI = false;
            List<EntityRef> allCharacters = CharacterUtils.GetAllPlayableCharacters(frame);
            foreach (EntityRef character in allCharacters)
            {
                if(EntityUtils.IsCharacterSpeedRunnersNPC(frame, character))
                {
                    allCharactersAreAI = true;
                    break;
                }
            }

            // AI volumes are destroyed only when no NPC is playing; volumes marked
            // PreventDestroyOnStart are always kept.
            if (!allCharactersAreAI)
            {
                var aiVolumesFilter = frame.Filter<AIVolume>();
                // Entities are destroyed while the filter is being walked, so this relies on the
                // frame tolerating destruction during iteration.
                while (aiVolumesFilter.NextUnsafe(out EntityRef entityRef, out AIVolume* aiVolume))
                {
                    if (!aiVolume->PreventDestroyOnStart)
                    {
                        EntityUtils.DestroyEntity(frame, entityRef);
                    }
                }
            }
        }

        /// <summary>
        /// Creates an entity with the /<see cref="Blastzone"/>/ <see cref="Transform2D"/>/ and /<see cref="SpeedRunnersBlastzone"/>/ components
        /// </summary>
        /// <param name="frame">The current game frame</param>
        public void CreateBlastzone(Frame frame)
        {
            EntityRef blastzoneEntity = frame.Create();
            // The three components go on one entity; SpeedRunnersBlastzone.TryFind below returns
            // the first match, which is expected to be this new entity.
            frame.Set(blastzoneEntity, new Blastzone());
            frame.Set(blastzoneEntity, new SpeedRunnersBlastzone());
            frame.Set(blastzoneEntity, new Transform2D());

            SpeedRunnersBlastzone* blastzone;
            if (SpeedRunnersBlastzone.TryFind(frame, out blastzone))
            {
                blastzone->Initialize(frame);
            }
        }

        /// <summary>
        /// Check if the character is alive
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="characterEntity">The entity which is checked if it has a live side</param>
        public override bool IsCharacterAlive(Frame frame, EntityRef characterEntity)
        {
            SpeedRunnersCharacter* character;
            // An entity without a SpeedRunnersCharacter component counts as not alive.
            return EntityUtils.TryGetSpeedRunnersCharacter(frame, characterEntity, out character) && (bool) character->Alive; //return if the entity is alive
        }
        
        /// <summary>
        /// Behavior called when a character completes a lap
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="checkpointEntity">The entity representing the checkpoint that was given by the character who completed the lap</param>
        /// <param name="characterEntity">The entity of the character who completed the lap</param>
        public virtual void OnLapCompleted(Frame frame, EntityRef checkpointEntity, EntityRef characterEntity)
        {
            
        }

        /// <summary>
        /// Behavior called when a sudden death starts
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="fromTime">Tells if the sudden death start from time end or not</param>
        public virtual void OnSuddenDeathStart(Frame frame, bool fromTime = false)
        {
            
        }
        
        /// <summary>
        /// Called when a character was hurt, but not killed.
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="characterEntity">The character entity that was hurt</param>
        /// <param name="attackDataID">The ID of the attack that hit the character</param>
        public void OnCharacterHurt(Frame frame, EntityRef characterEntity, HashString attackDataID)
        {
            // Converts the HashString to its int hash, so subclasses only need to override the int
            // overload.
            OnCharacterHurt(frame, characterEntity, attackDataID.Hash);
        }

        /// <summary>
        /// Called when a character was hurt, but not killed.
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="characterEntity">The character entity that was hurt</param>
        /// <param name="attackDataID">The ID of the attack that hit the character</param>
        public virtual void OnCharacterHurt(Frame frame, EntityRef characterEntity, int attackDataID)
        {
            
        }
        
        /// <summary>
        /// Moves all ranked players to the last respawn point, spaced along the floor and facing the respawn direction, and resets their race state
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="initialSpawn">If is the initial players spawn of the game. If true, will not call /<see cref="Combat.NotifyRespawn"/>/, which resets
        /// all attacks hit lists and could cause double collisions</param>
        public virtual void MovePlayersToRespawnPoints(Frame frame, bool initialSpawn)
        {
            CheckpointManager* checkpointManager;
            if (!CheckpointManager.TryFind(frame, out checkpointManager))
            {
                return;
            }
            
            // Spacing is computed from the number of playable characters, before any of them are
            // moved.
            FP respawnSpacing = CalculateRespawnSpacing(frame);
            // Checkpoints stay disabled while players are teleported and are enabled again only at
            // the end; an early return leaves them disabled.
            checkpointManager->DisableCheckpoints(frame);

            RespawnPoint* lastRespawnPoint;
            Transform2D* lastRespawnPointTransform;
            // These lookups may fail; the block below fills both pointers when no respawn point
            // has been recorded yet.
            EntityUtils.TryGetRespawnPoint(frame, checkpointManager->LastRespawnPoint, out lastRespawnPoint);
            EntityUtils.TryGetTransform(frame, checkpointManager->LastRespawnPoint, out lastRespawnPointTransform);
            
            //first time entering, last respawn is none, so start by finding the respawn point with isInitial set to true
            if (checkpointManager->LastRespawnPoint == EntityRef.None)
            {
                var respawnPointFilter = frame.Filter<RespawnPoint, Transform2D>();
                while (respawnPointFilter.NextUnsafe(out EntityRef entity, out RespawnPoint* respawnPoint, out Transform2D* transform))
                {
                    if (!respawnPoint->IsInitial)
                    {
                        continue;
                    }
                    
                    lastRespawnPoint = respawnPoint;
                    lastRespawnPointTransform = transform;
                    //break the loop
                    break;
                }
            }

            // The spawn direction is opposite to the point's Direction: Right gives -1, anything
            // else gives 1.
            checkpointManager->LastSpawnDirection = lastRespawnPoint->Direction == RespawnDirection.Right ? -1 : 1;

            FPVector2 actualRespawnPoint = lastRespawnPointTransform->Position;
            FPVector2 backAndForthPoint = actualRespawnPoint;
            
            int flatLayer = PhysicsUtils.GetDefaultLayerMask(frame);

            QList<EntityRef> rankingList;
            if(!frame.TryResolveList(checkpointManager->Ranking, out rankingList))
            {
                return;
            }

            // On the initial spawn this stays 0, so every player starts with no laps.
            int charactersLaps = 0;
            
            // first see if the character who won is still alive
            if (!initialSpawn && EntityUtils.TryGetSpeedRunnersCharacter(frame, checkpointManager->CurrentWinningPlayer, out SpeedRunnersCharacter* winningCharacter))
            {
                charactersLaps = winningCharacter->Laps;
            }
            else if(!initialSpawn)
            {
                for (int i = 0; i < rankingList.Count; i++)
                {
                    EntityRef playableCharacter = rankingList[i];
                    SpeedRunnersCharacter* character;
                    if (EntityUtils.TryGetSpeedRunnersCharacter(frame, playableCharacter, out character))
                    {
                        charactersLaps = character->Laps;
                        break;
                    }
                }
            }

            for (int i = 0; i < rankingList.Count; i++)
            {
                EntityRef playableCharacter = rankingList[i];

                // Skipped on the initial spawn because NotifyRespawn clears attack hit lists,
                // which could cause double collisions.
                if (!initialSpawn)
                {
                    Combat* combatComponent;
                    if(EntityUtils.TryGetCombat(frame, playableCharacter, out combatComponent))
                    {
                        combatComponent->NotifyRespawn(frame);
                    }
                }

                GameEntity* gameEntity;
                if (EntityUtils.TryGetGameEntity(frame, playableCharacter, out gameEntity))
                {
                    gameEntity->UpdateFacingDirection(frame, gameEntity, checkpointManager->LastSpawnDirection);
                }
                
                SpeedRunnersCharacter* speedRunnersCharacter;
                if (EntityUtils.TryGetSpeedRunnersCharacter(frame, playableCharacter, out speedRunnersCharacter))
                {
                    speedRunnersCharacter->Alive = true;
                    speedRunnersCharacter->TimeSinceDeath = 0;
                    // Everyone aims for the checkpoint after the chosen respawn point, so the race
                    // resumes from there.
                    speedRunnersCharacter->TargetCheckpoint = lastRespawnPoint->NextCheckPoint;
                    speedRunnersCharacter->Laps = charactersLaps;
                    speedRunnersCharacter->EnteredCheckpointGoingForward = false;
                    speedRunnersCharacter->EnteredCheckpointGoingBackward = false;
                    speedRunnersCharacter->IsSteppingOverLedge = false;
                }

                SpeedRunnersNPC* ai;
                if (EntityUtils.TryGetSpeedRunnersNPC(frame, playableCharacter, out ai))
                {
                    // NPCs run the same way as LastSpawnDirection, which 1 maps to Right.
                    if (checkpointManager->LastSpawnDirection == 1)
                    {
                        ai->RunningDirection = RunningDirection.Right;
                    }
                    else
                    {
                        ai->RunningDirection = RunningDirection.Left;
                    }

                    // Reset runs after RunningDirection is set, so the NPC starts over with the
                    // new direction.
                    ai->Reset(frame);
                }
                
                // The ray runs from 1.5 above down to 2 below the current point, so the floor is
                // found within that 3.5-unit band, e.g. point Y 10 casts from 11.5 to 8.
                FPVector2 highLinecastOrigin = new FPVector2(actualRespawnPoint.X, actualRespawnPoint.Y + FP._1 + FP._0_50);
                FPVector2 lowLinecastOrigin = new FPVector2(actualRespawnPoint.X, actualRespawnPoint.Y - 2);
                LinecastHitInfo linecastHitInfo = PhysicsSystem.ComplexLinecast(frame, EntityRef.None, highLinecastOrigin, lowLinecastOrigin, highLinecastOrigin, flatLayer, false);
                if (linecastHitInfo.Hit.HasValue)
                {
                    backAndForthPoint = actualRespawnPoint;
                    FPVector2 surfaceNormal = linecastHitInfo.Hit.Value.Normal;

                    // (n.Y, -n.X) is the floor tangent, so each player is placed one spacing
                    // further along the slope; with a flat normal (0,1), spacing 2 and direction
                    // -1 the next point moves +2 in X.
                    FPVector2 directionMultiplicator = -checkpointManager->LastSpawnDirection * respawnSpacing * new FPVector2(surfaceNormal.Y, - surfaceNormal.X);
                    // The next player's point advances from the hit point, so players line up one
                    // after another along the floor.
                    actualRespawnPoint = linecastHitInfo.Hit.Value.Point + directionMultiplicator;
                    
                    PhysicsSystem.TeleportEntity(frame, playableCharacter, linecastHitInfo.Hit.Value.Point);
                }
                else
                {
                    // No floor was found, so the player goes to the last point unchanged, and
                    // actualRespawnPoint does not advance; any further players stack here.
                    PhysicsSystem.TeleportEntity(frame, playableCharacter, backAndForthPoint);
                }
            }

            // Re-enabled only after every player has been moved, so teleports cannot trigger
            // checkpoints.
            checkpointManager->EnableCheckpoints(frame);
        }

        /// <summary>
        /// Returns the first SpawnPoint dropped onto the floor for every caller; spawnPointID,
        /// adjustedToFloor, spawnOrder and random are not used.
        /// </summary>
        public override bool TryGetSpawnPoint(Frame frame, HashString spawnPointID, bool adjustedToFloor, out FPVector2 spawnPosition, out int facingDirection, int spawnOrder = -1, bool random = false)
        {
            spawnPosition = FPVector2.Zero;
            facingDirection = 1;
                
            var spawnPointsFilter = frame.Filter<Transform2D, SpawnPoint>();
            // If no SpawnPoint exists the position stays at zero and the floor cast starts from
            // the origin.
            if (spawnPointsFilter.NextUnsafe(out EntityRef entity, out Transform2D* transform, out SpawnPoint* spawnPoint))
            {
                spawnPosition = transform->Position;
            }
            
            CheckpointManager* checkpointManager;
            if (!CheckpointManager.TryFind(frame, out checkpointManager))
            {
                return false;
            }
            
            QList<EntityRef> checkpoints;
            // The checkpoint list is indexed without a count check, so an empty list would throw
            // here.
            if(!frame.TryResolveList(checkpointManager->CheckpointList, out checkpoints))
            {
                return false;
            }
            
            EntityRef lastCheckpoint = checkpoints[checkpoints.Count - 1];
            EntityRef firstCheckpoint = checkpoints[0];
            
            Transform2D* lastCheckpointTransform;
            if(!EntityUtils.TryGetTransform(frame, lastCheckpoint, out lastCheckpointTransform))
            {
                return false;
            }
            
            Transform2D* firstCheckpointTransform;
            if(!EntityUtils.TryGetTransform(frame, firstCheckpoint, out firstCheckpointTransform))
            {
                return false;
            }
            
            // Only the sign of X is used: a course running left gives spawnDirection -1, and
            // players face the opposite way.
            FPVector2 courseDirection = (lastCheckpointTransform->Position - firstCheckpointTransform->Position).Normalized;
            
            int spawnDirection = 1;
            
            if (courseDirection.X < 0)
            {
                spawnDirection = -1;
            }

            facingDirection = -spawnDirection;

            FPVector2 centerSpawnPoint = spawnPosition;
            // Casts 10 units straight down; with no hit the unadjusted spawn point is returned,
            // still with true.
            FPVector2 playerEndPoint = centerSpawnPoint - new FPVector2(0, 10);
            
            // One-way platforms are left out so the spawn lands on solid floor only.
            int layerMask = PhysicsUtils.GetFloorLayerMask(frame, ignoreThinPlatforms: true);
            LinecastHitInfo hitInfo = PhysicsSystem.ComplexLinecast(frame, EntityRef.None, centerSpawnPoint, playerEndPoint, centerSpawnPoint, layerMask, false);
            if (hitInfo.Hit.HasValue)
            {
                spawnPosition = hitInfo.Hit.Value.Point;
            }
            
            return true;
        }

        /// <summary>
        /// Iterates over all the characters and changes their state to entranceState, which make them play the entrance animation
        /// </summary>
        /// <param name="frame">The current game frame</param>
        protected void StartCharactersEntrance(Frame frame)
        {
            List<EntityRef> allCharacters = CharacterUtils.GetAllPlayableCharacters(frame);
            for (int i = 0; i < allCharacters.Count; i++)
            {
                StateMachine* stateMachine;
                if(EntityUtils.TryGetStateMachine(frame, allCharacters[i], out stateMachine))
                {
                    // The true argument is passed on every change; players who already have the
                    // Entrance state get it again.
                    stateMachine->ChangeState(frame, EntranceState.Hash, true);
                }
            }
        }

        /// <summary>
        /// Iterates over all the characters and changes their state to idleState
        /// </summary>
        /// <param name="frame">The current game frame</param>
        protected void EndCharactersEntrance(Frame frame)
        {
            List<EntityRef> allCharacters = CharacterUtils.GetAllPlayableCharacters(frame);
            for (int i = 0; i < allCharacters.Count; i++)
            {
                StateMachine* stateMachine;
                if (EntityUtils.TryGetStateMachine(frame, allCharacters[i], out stateMachine))
                {
                    stateMachine->ChangeState(frame, IdleState.Hash, true);
                }
            }
        }

        public void UpdateBlastzone(Frame frame)
        {
            // Does nothing when no blastzone was created in OnLoadingFinished.
            if (!BlastzoneActive)
            {
                return;
            }

            SpeedRunnersBlastzone* blastzone;
            if (SpeedRunnersBlastzone.TryFind(frame, out blastzone))
            {
                blastzone->UpdateBlastzone(frame);
            }
        }
        
        /// <summary>
        /// Calculates the spacing between respawn points depending on how many of them there are in the level
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <returns>The spacing between respawn points</returns>
        protected FP CalculateRespawnSpacing(Frame frame)
        {
            List<EntityRef> playableCharacters = CharacterUtils.GetAllPlayableCharacters(frame);
            // Spacing is the total length split over the gaps between players, capped at twice the
            // minimum; with 6 and 4 players, 6/3=2 is capped at 2. Max(1, ...) keeps one or zero
            // players from dividing by zero.
            var spacing = FPMath.Min(2 * MinRespawnSpacing, TotalRespawnLength / FPMath.Max(FP._1, playableCharacters.Count - 1));

            return spacing;
        }
    }
}
