namespace Quantum
{
    using Photon.Deterministic;
    using System.Collections.Generic;
    using Quantum.Inspector;
    
    /// <summary>
    /// Class that handles the various states of a Big Battle Race game mode
    /// </summary>
    [System.Serializable]
    public unsafe class PlatformFightGameMode : SpeedRunnersBaseGameMode
    {
        [Header("Time modifiers")]
        public GameSpeedModifier SlowdownTimeModifier = new GameSpeedModifier(new HashString("RaceEndSlowdown"), FP._0_20, true, false);

        /// <summary>
        /// These waits are in seconds and are counted down with unscaled delta time, so the
        /// end-of-round slowdown does not stretch them.
        /// </summary>
        public FP WaitTimeBetweenRounds = (FP) 2;
        public FP WaitTimeToReturnToMainMenu = (FP) 3;
        public FP WaitTimeToShowBanners = (FP) 1;
        
        /// <summary>
        /// Tries to find an entity that has the <see cref="PlatformFightGameModeManager"/> component
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="speedBrosGameModeManager">If a valid<see cref="PlatformFightGameModeManager"/> was found, it will be assigned to this variable. Otherwise it will be null</param>
        public static bool TryFindGameModeManager(Frame frame, out PlatformFightGameModeManager* speedBrosGameModeManager)
        {
            var filter = frame.Filter<PlatformFightGameModeManager>();
            EntityRef entityRef;
            // Only the first manager is used; StartMatch is expected to create exactly one.
            if (filter.NextUnsafe(out entityRef, out speedBrosGameModeManager))
            {
                return true;
            }
        
            return false;
        }
        
        /// <summary>
        /// Called by GameController after asset loading
        /// </summary>
        /// <param name="frame">The current game frame</param>
        public override void OnLoadingFinished(Frame frame)
        {
            base.OnLoadingFinished(frame);
            // Players are placed on the respawn points right away, without NotifyRespawn, before
            // the entrance animation starts.
            MovePlayersToRespawnPoints(frame, true);
            StartCharactersEntrance(frame);
            StartMatch(frame);
        }

        /// <summary>
        /// Behavior that has to be done when the match/round is starting
        /// </summary>
        /// <param name="frame">The current game frame</param>
        protected virtual void StartMatch(Frame frame)
        {
            frame.Events.ShowCountdownBannerAnimation();
            
            // Each call creates a new manager entity; calling this again would leave several, and
            // only the first one found is ever updated.
            EntityRef entityRef = frame.Create();
            PlatformFightGameModeManager gameModeManager = new PlatformFightGameModeManager
            {
                CurrentState = PlatformFightState.BannerShow,
                CurrentCountdown = WaitTimeToShowBanners
            };
        
            frame.Set(entityRef, gameModeManager);
                
            Blastzone* blastzone;
            if (Blastzone.TryFind(frame, out blastzone))
            {
                // The blastzone is already armed during the banner and countdown phases.
                blastzone->TriggerEnabled = true;
            }
            
            List<EntityRef> playableCharacters = CharacterUtils.GetAllPlayableCharacters(frame);
            foreach (EntityRef playableCharacter in playableCharacters)
            {
                PhysicsBody* physicsBody;
                if(EntityUtils.TryGetPhysicsBody(frame, playableCharacter, out physicsBody))
                {
                    physicsBody->DetectBlastzones = true;
                    physicsBody->DetectTopBlastzone = true;
                }
            }
        }
        
        /// <summary>
        /// Called during the game update. Calls the appropriate behavior that should happen for the game mode current state
        /// </summary>
        /// <param name="frame">The current game frame</param>
        public override void OnUpdate(Frame frame)
        {
            base.OnUpdate(frame);
            PlatformFightGameModeManager* gameModeManager;
            if (!TryFindGameModeManager(frame, out gameModeManager))
            {
                return;
            }

            // The state machine runs BannerShow, then Countdown, then Playing, then either
            // RoundWait (which returns to Countdown) or RaceFinished (which moves to Undefined).
            switch (gameModeManager->CurrentState)
            {
                case PlatformFightState.BannerShow:
                {
                    OnBannerShowUpdate(frame, gameModeManager);
                    break;
                }
                case PlatformFightState.Countdown:
                {
                    OnCountdownUpdate(frame, gameModeManager);
                    break;
                }
                case PlatformFightState.Playing:
                {
                    OnPlayingUpdate(frame, gameModeManager);
                    break;
                }
                case PlatformFightState.RoundWait:
                {
                    OnRoundWaitUpdate(frame, gameModeManager);
                    break;
                }
                case PlatformFightState.RaceFinished:
                {
                    OnRaceFinishedUpdate(frame, gameModeManager);
                    break;
                }
                case PlatformFightState.Undefined:
                default:
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Called when the game mode is in the RaceFinished state, in which the game mode will wait for the victory animation over, so we
        /// can go back to the main menu
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="gameModeManager">The <see cref="PlatformFightGameModeManager"/> that is being used by this game mode</param>
        public virtual void OnRaceFinishedUpdate(Frame frame, PlatformFightGameModeManager *gameModeManager)
        {
            if (IsCountdownOver(frame, gameModeManager))
            {
                // Clearing LoadingFinished, together with the Undefined state, stops any further
                // updates of this match.
                frame.Global->LoadingFinished = false;
                gameModeManager->CurrentState = PlatformFightState.Undefined;
                GameTimeManager.RemoveSpeedModifier(frame, SlowdownTimeModifier.ID.Hash);
                frame.Events.NotifyMatchFinished();
            }
        }

        /// <summary>
        /// Called when the game mode is in the RoundWait state, in which the game mode will wait during the victory animation so we can decide when it is the correct 
        /// time to switch back to the countdown state
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="gameModeManager">The <see cref="PlatformFightGameModeManager"/> that is being used by this game mode</param>
        public virtual void OnRoundWaitUpdate(Frame frame, PlatformFightGameModeManager *gameModeManager)
        {
            if (IsCountdownOver(frame, gameModeManager))
            {
                gameModeManager->CurrentState = PlatformFightState.Countdown;
                // The next round repeats the intro countdown; ResetRound plays the intro animation
                // to match.
                gameModeManager->CurrentCountdown = frame.RuntimeConfig.IntroAnimationDuration;
                ResetRound(frame);
                // The slowdown added in OnMatchEnd is removed only once the players are back in
                // position.
                GameTimeManager.RemoveSpeedModifier(frame, SlowdownTimeModifier.ID.Hash);
            }
        }

        /// <summary>
        /// Called when the game mode is in the Playing state, in which the game mode will update the checkpoints and check if a character has finished a lap
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="gameModeManager">The <see cref="PlatformFightGameModeManager"/> that is being used by this game mode</param>
        public virtual void OnPlayingUpdate(Frame frame, PlatformFightGameModeManager *gameModeManager)
        {
            var checkpointManagerFilter = frame.Filter<CheckpointManager>();
            if (checkpointManagerFilter.NextUnsafe(out EntityRef entity, out CheckpointManager* checkpointManager))
            {
                checkpointManager->Update(frame);
            }
        }

        /// <summary>
        /// Called when the game mode is in the Countdown state, from which the behavior will be to play go animation, unlock input
        /// player movement and set the game mode state to playing
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="gameModeManager">The <see cref="PlatformFightGameModeManager"/> that is being used by this game mode</param>
        public virtual void OnCountdownUpdate(Frame frame, PlatformFightGameModeManager *gameModeManager)
        {
            if (IsCountdownOver(frame, gameModeManager))
            {
                OnCountdownUpdateOver(frame, gameModeManager);
            }
        }

        
        /// <summary>
        /// Called when the game mode is in the Countdown state, from which the behavior will be to play go animation, unlock input
        /// player movement and set the game mode state to playing
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="gameModeManager">The <see cref="PlatformFightGameModeManager"/> that is being used by this game mode</param>
        public virtual void OnCountdownUpdateOver(Frame frame, PlatformFightGameModeManager *gameModeManager)
        {
            EnablePlayersInput(frame);
            EnableNPCs(frame);
            EndCharactersEntrance(frame);
            gameModeManager->CurrentState = PlatformFightState.Playing;
            Blastzone* blastzone;
            if (Blastzone.TryFind(frame, out blastzone))
            {
                blastzone->TriggerEnabled = true;
            }
            
            frame.Events.CountdownFinished();
        }

        /// <summary>
        /// Called when the game mode is in the BannerShow state, in which we must wait untill the banner show animation is over, so we can change the state to countdown
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="gameModeManager">The <see cref="PlatformFightGameModeManager"/> that is being used by this game mode</param>
        public virtual void OnBannerShowUpdate(Frame frame, PlatformFightGameModeManager *gameModeManager)
        {
            if (IsCountdownOver(frame, gameModeManager))
            {
                gameModeManager->CurrentCountdown = frame.RuntimeConfig.IntroAnimationDuration;
                frame.Events.MatchStarted();
                frame.Events.ShowIntroAnimation();
                frame.Events.PlayStageMusic();
                gameModeManager->CurrentState = PlatformFightState.Countdown;
            }
        }

        /// <summary>
        /// Moves every character to a respawn point, adjusted to the floor, and resets its race state
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="initialSpawn">If is the initial players spawn of the game. If true, will not call /<see cref="Combat.NotifyRespawn"/>/, which resets
        /// all attacks hit lists and could cause double collisions</param>
        public override void MovePlayersToRespawnPoints(Frame frame, bool initialSpawn)
        {
            var respawnPointFilter = frame.Filter<RespawnPoint, Transform2D>();
            var charactersFilter = frame.Filter<SpeedRunnersCharacter, Transform2D>();
            // Respawn points are collected in filter order, and characters take them by index in
            // their own filter order.
            List<FPVector2> respawnPoints = new List<FPVector2>();
            int flatLayer = PhysicsUtils.GetDefaultLayerMask(frame);
            //First we collect every respawn point, adjusted to the floor below it
            while (respawnPointFilter.NextUnsafe(out EntityRef entity, out RespawnPoint* respawn, out Transform2D* respawnTransform))
            {
                FPVector2 highLinecastOrigin = new FPVector2(respawnTransform->Position.X, respawnTransform->Position.Y + FP._1 + FP._0_50);
                FPVector2 lowLinecastOrigin = new FPVector2(respawnTransform->Position.X, respawnTransform->Position.Y - 2);
                
                LinecastHitInfo linecastHitInfo = PhysicsSystem.ComplexLinecast(frame, EntityRef.None, highLinecastOrigin, lowLinecastOrigin, highLinecastOrigin, flatLayer, false);
                if (linecastHitInfo.Hit.HasValue)
                {
                    respawnPoints.Add(linecastHitInfo.Hit.Value.Point);
                }
                else
                {
                    respawnPoints.Add(respawnTransform->Position);
                }
            }

            int i = 0;
            
            while (charactersFilter.NextUnsafe(out EntityRef entity, out SpeedRunnersCharacter* speedCharacter, out Transform2D* characterTransform))
            {
                if (!initialSpawn)
                {
                    Combat* combatComponent;
                    if(EntityUtils.TryGetCombat(frame, entity, out combatComponent))
                    {
                        combatComponent->NotifyRespawn(frame);
                    }
                }

                GameEntity* gameEntity;
                if (EntityUtils.TryGetGameEntity(frame, entity, out gameEntity))
                {
                    // Everyone faces direction 1, whatever the layout of the level.
                    gameEntity->UpdateFacingDirection(frame, gameEntity, 1);
                }
                
                // There must be at least as many respawn points as characters, or indexing here
                // throws.
                PhysicsSystem.TeleportEntity(frame, entity, respawnPoints[i]);
                
                speedCharacter->Alive = true;
                speedCharacter->TimeSinceDeath = 0;
                speedCharacter->Rank = 1;
                speedCharacter->TargetCheckpoint = EntityRef.None;
                speedCharacter->Laps = 0;
                speedCharacter->EnteredCheckpointGoingForward = false;
                speedCharacter->EnteredCheckpointGoingBackward = false;
                speedCharacter->IsSteppingOverLedge = false;
                // Every player starts a round with the powerful tackle.
                speedCharacter->HasPowerfulTackle = true;

                i++;
            }
        }
        
        public override void OnCharacterKnockOut(Frame frame, EntityRef entity)
        {
            base.OnCharacterKnockOut(frame, entity);
            
            PlatformFightGameModeManager* gameModeManager;
            if (TryFindGameModeManager(frame, out gameModeManager))
            {
                // Knockouts outside Playing are ignored, so a second fall during the slowdown
                // cannot end the round twice; the event at the end of the method still fires.
                if (gameModeManager->CurrentState != PlatformFightState.Playing)
                {
                    return;
                }

                SpeedRunnersCharacter* character;
                if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out character))
                {
                    // Alive must be cleared before HasMatchEnded counts the survivors.
                    character->Alive = false;
                }
                
                Blastzone* blastzone;
                if (Blastzone.TryFind(frame, out blastzone))
                {
                    // Disarmed once someone is knocked out; it is armed again by ResetRound or the
                    // countdown.
                    blastzone->TriggerEnabled = false;
                }

                // Always passed as false to the knockout event.
                bool lastHit = false;
                if(HasMatchEnded(frame))
                {
                    OnMatchEnd(frame);
                }

                Transform2D* transform;
                if(EntityUtils.TryGetTransform(frame, entity, out transform))
                {
                    frame.Events.CharacterKnockout(transform->Position, lastHit);
                    frame.Events.PlaySFX("event:/Sound Effects/UI/CharacterKO", transform->Position, 0);
                }
            }
            
            frame.Events.OnCharacterKnockOut(entity);
        }

        /// <summary>
        /// Behavior called when the match/round ends. Will also check the total rounds amount, when applicable, to determine the game victory
        /// </summary>
        /// <param name="frame">The current game frame</param>
        public override void OnMatchEnd(Frame frame)
        {
            base.OnMatchEnd(frame);

            DisablePlayersInput(frame);
            DisableNPCs(frame);
            GameTimeManager.AddSpeedModifier(frame, SlowdownTimeModifier);

            // The winner is the first playable character still alive; if nobody survives this is
            // EntityRef.None.
            EntityRef winnerCharacter = GetWinnerCharacter(frame);

            PlayerStats* playerStats;
            if (EntityUtils.TryGetPlayerStats(frame, winnerCharacter, out playerStats))
            {
                // Only a winner with PlayerStats gets a round added.
                playerStats->RoundsWon++;
            }

            var items = frame.Filter<SpeedRunnersItem>();
            while(items.NextUnsafe(out EntityRef item, out SpeedRunnersItem* speedrunnersItem))
            {
                if (speedrunnersItem->DestroyOnRoundEnd)
                {
                    EntityUtils.DestroyEntity(frame, item);
                }
            }

            PlatformFightGameModeManager* gameModeManager;
            if (TryFindGameModeManager(frame, out gameModeManager))
            {
                // Only a winner with PlayerStats can reach the rounds needed to win the match.
                if (playerStats != null && playerStats->RoundsWon >= frame.RuntimeConfig.MatchRules.RoundsAmount)
                {
                    gameModeManager->CurrentState = PlatformFightState.RaceFinished;
                    gameModeManager->CurrentCountdown = WaitTimeToReturnToMainMenu;
                    GeneralCharacterEvents.OnMatchVictory(frame, winnerCharacter);
                    frame.Events.NotifyRaceEnd(frame);
                }
                else
                {
                    // somebody won but there are more rounds left
                    gameModeManager->CurrentState = PlatformFightState.RoundWait;
                    gameModeManager->CurrentCountdown = WaitTimeBetweenRounds;
                    GeneralCharacterEvents.OnRoundVictory(frame, winnerCharacter);
                    frame.Events.ShowRaceRoundEndMessage(winnerCharacter, playerStats != null ? playerStats->RoundsWon : default);
                }
            }
        }

        /// <summary>
        /// Behavior called when a character reaches the blastzone. Will handle the new loser ranking
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="blastzoneEdge">The edge of the blastzone that the character entered</param>
        /// <param name="entity">The character entity that reached the blastzone</param>
        public override bool OnCharacterEnterBlastzone(Frame frame, BlastzoneEdge blastzoneEdge, EntityRef entity)
        {
            SpeedRunnersCharacter* speedRunners;
            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out speedRunners))
            {
                // The rank equals the alive count when the character falls, e.g. 3 alive gives
                // rank 3; the faller is still flagged alive at this point and counts itself.
                speedRunners->Rank = GetNewLoserRank(frame);
            }
            
            // Always true: every blastzone entry is accepted as a knockout.
            return true;
        }
        
        /// <summary>
        /// Re-enables the blastzone, moves all players to the respawn points and restarts the round presentation
        /// </summary>
        /// <param name="frame">The current game frame</param>
        protected void ResetRound(Frame frame)
        {
            Blastzone* blastzone;
            if (Blastzone.TryFind(frame, out blastzone))
            {
                blastzone->TriggerEnabled = true;
            }
            
            List<EntityRef> playableCharacters = CharacterUtils.GetAllPlayableCharacters(frame);
            foreach (EntityRef playableCharacter in playableCharacters)
            {
                PhysicsBody* physicsBody;
                if(EntityUtils.TryGetPhysicsBody(frame, playableCharacter, out physicsBody))
                {
                    physicsBody->DetectBlastzones = true;
                    physicsBody->DetectTopBlastzone = true;
                }
            }
            
            // Passing false calls NotifyRespawn, clearing the hit lists left over from the last
            // round.
            MovePlayersToRespawnPoints(frame, false);
            FocusCamera(frame);
            UpdateBlastzone(frame);
            frame.Events.ShowIntroAnimation();
            frame.Events.PlayStageMusic();
            frame.Events.OnResetRaceRound();
        }

        /// <summary>
        /// Helper method to update the current timer of the game mode and check whether the time is over
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <param name="gameModeManager">The <see cref="PlatformFightGameModeManager"/> that is being used by this game mode</param>
        private bool IsCountdownOver(Frame frame, PlatformFightGameModeManager *gameModeManager)
        {
            // Subtracts time on every call, so this must be called once per frame for each state;
            // unscaled time ignores speed modifiers.
            gameModeManager->CurrentCountdown -= GameTimeManager.UnscaledDeltaTime(frame);
            
            if (gameModeManager->CurrentCountdown <= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Helper method to return the character who won the race
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <returns>The character entity reference that won the race</returns>
        protected virtual EntityRef GetWinnerCharacter(Frame frame)
        {
            List<EntityRef> playableCharacters = CharacterUtils.GetAllPlayableCharacters(frame);
            foreach (EntityRef playableCharacter in playableCharacters)
            {
                SpeedRunnersCharacter* character;
                if (EntityUtils.TryGetSpeedRunnersCharacter(frame, playableCharacter, out character) && (bool) character->Alive)
                {
                    return playableCharacter;
                }
            }
            
            return EntityRef.None;
        }

        /// <summary>
        /// Get whether the game's ending condition has been reached
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <returns>Whether the match has ended or not</returns>
        public override bool HasMatchEnded(Frame frame)
        {
            // With teams, the round ends when at most one team still has someone alive; without
            // teams, at most one player. Zero alive also ends it.
            if (frame.RuntimeConfig.MatchRules.TeamsActive)
            {
                if (GetTeamsAliveAmount(frame) <= 1)
                {
                    return true;
                }
            }
            else
            {
                if (GetPlayersAliveAmount(frame) <= 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Helper method to compute the new ranking for a player that fell in the blast zone, by decreasing the alive players amount and using it as it's new rank
        /// </summary>
        /// <param name="frame">The current game frame</param>
        /// <returns>The new rank that has to be assigned to a character that has fell into the blast zone</returns>
        private int GetNewLoserRank(Frame frame)
        {
            int aliveAmount = 0;
            List<EntityRef> playableCharacters = CharacterUtils.GetAllPlayableCharacters(frame);
            foreach (EntityRef playableCharacter in playableCharacters)
            {
                SpeedRunnersCharacter* character;
                if (EntityUtils.TryGetSpeedRunnersCharacter(frame, playableCharacter, out character) && (bool) character->Alive)
                {
                    aliveAmount++;
                }
            }

            return aliveAmount;
        }
    }
}
