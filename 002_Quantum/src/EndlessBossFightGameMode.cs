/*
 * Runs an endless boss fight in which room layouts are spawned as platforms further along the X
 * axis while the oldest are destroyed, keeping at most MaxPlataforms rooms alive.
 * OnBossFightInfoSetup creates the EndlessGameModeManager entity that holds the anchor list and
 * the spawn counter, freezes the boss and spawns the first rooms. The boss is woken in
 * OnCampaignDialogueFinished, or in StartMatch when there is no dialogue. Each playing frame,
 * OnPlayingUpdate spawns one more room once a character nears the newest anchor. Blastzone
 * handling bounces characters off the top and right edges and, after a knockout that leaves
 * stamina, respawns them at the camera's centre.
 */
using Photon.Deterministic;
using Quantum.Collections;
using Quantum;
using System.Collections.Generic;

namespace Quantum
{
    [System.Serializable]
    public unsafe class EndlessBossFightGameMode : BossFightGameMode
    {
        /// <summary>
        /// Distance along X before the newest room anchor at which a character triggers the next
        /// spawn; see OnPlayingUpdate.
        /// </summary>
        public FP SpawnThreshold = 20;
        /// <summary>
        /// Rooms to pick from: index 0 is always the first room spawned, and later rooms are drawn
        /// at random from the whole list, so index 0 can come up again.
        /// </summary>
        public List<AssetRefRoomConfig> RoomConfigs;
        /// <summary>
        /// Downward speed given to a character that touches the top blastzone.
        /// </summary>
        public FP TopBlastzoneBouncePower = 8;
        /// <summary>
        /// Leftward speed given to a character that touches the right blastzone.
        /// </summary>
        public FP RightBlastzoneBouncePower = 4;
        /// <summary>
        /// Cap on live rooms, and also the number of rooms spawned up front in
        /// OnBossFightInfoSetup.
        /// </summary>
        public int MaxPlataforms;
        /// <summary>
        /// Horizontal gap between consecutive room anchors: room n is anchored at X = n *
        /// PlataformDistance.
        /// </summary>
        public FP PlataformDistance;
        /// <summary>
        /// Recorded in OnLoadingFinished and reused in OnBossFightInfoSetup; with several
        /// playables, the position of the last one visited is the one kept.
        /// </summary>
        FPVector2 FirstSpawnPosition;

        /// <summary>
        /// Turns on top-blastzone detection for every playable so that OnCharacterEnterBlastzone
        /// sees top hits, and turns off sudden death before the base setup runs.
        /// </summary>
        public override void OnLoadingFinished(Frame frame)
        {
            var playables = CharacterUtils.GetAllPlayableCharacters(frame);
            foreach (var playable in playables)
            {
                if (EntityUtils.TryGetPhysicsBody(frame, playable, out var physicsBody))
                {
                    physicsBody->DetectBlastzones = true;
                    physicsBody->DetectTopBlastzone = true;
                }
                if (EntityUtils.TryGetTransform(frame, playable, out var transform))
                {
                    FirstSpawnPosition = transform->Position;
                }
            }
            if (SpeedRunnersBlastzone.TryFind(frame, out var blastzone))
            {
                blastzone->TimerSuddenDeath = false;
            }

            base.OnLoadingFinished(frame);
        }
        /// <summary>
        /// Must run before StartMatch and OnPlayingUpdate, because it creates the
        /// EndlessGameModeManager that both look up; until then they return early.
        /// </summary>
        public override void OnBossFightInfoSetup(Frame frame, bool hasDialogue, int difficulty)
        {
            var characterFilter = frame.Filter<SpeedRunnersCharacter>();
            // Only the first character the filter yields is moved back to the recorded start.
            if (characterFilter.NextUnsafe(out EntityRef character, out SpeedRunnersCharacter* speedRunnersCharacter))
            {
                if (EntityUtils.TryGetTransform(frame, character, out var transform))
                {
                    transform->Position = FirstSpawnPosition;
                }
            }
            RoundLost = false;
            // The 8 is only the list's initial capacity; SpawnNextPlatform keeps its length at or
            // below MaxPlataforms.
            EntityRef entity = frame.Create();
            frame.Set(entity, new EndlessGameModeManager
            {
                Plataforms = frame.AllocateList<EntityRef>(8)
            });
            var bossFilter = frame.Filter<CampaignBoss, StateMachine, CombatStamina>();
            if (bossFilter.NextUnsafe(out EntityRef boss, out Quantum.CampaignBoss* _boss, out StateMachine* sm, out CombatStamina* stamina))
            {
                // The boss is frozen by deactivating its state machine and physics body until the
                // match starts.
                EntityUtils.TryGetStateMachine(frame, boss, out var _sm);
                _sm->Active = false;
                EntityUtils.TryGetPhysicsBody(frame, boss, out var _pb);
                _pb->Active = false;

                // Both the stamina and the state machine's difficulty variable are keyed by
                // difficulty, so difficulty must be a valid index into BossStamina.
                stamina->Stamina = BossStamina[difficulty];
                sm->SetVariable(frame, BossDifficultyVariableID, difficulty);

                frame.Events.SetInitialBossHUDInfo(stamina->Stamina, _boss->BossID);

            }
            if (TryFindManager(frame, out var endlessManager))
            {
                // Spawns MaxPlataforms rooms at once, the first from RoomConfigs[0]; the list
                // never exceeds the cap during this loop, so no room is destroyed here.
                for (int i = 0; i < MaxPlataforms; ++i)
                {
                    SpawnNextPlatform(frame, endlessManager);
                }
                // Stored here because StartMatch reads it to decide whether it must wake the boss
                // itself.
                endlessManager->HasDialogue = hasDialogue;

                SpeedRunners.Classes.CampaignUtils.PlayCampaignDialogue(frame, this, hasDialogue, DialogueSpeedModifier);
            }
        }

        /// <summary>
        /// Wakes the boss, lifts the dialogue speed modifier and starts the match; StartMatch then
        /// skips waking the boss because HasDialogue is true.
        /// </summary>
        public override void OnCampaignDialogueFinished(Frame frame)
        {
            if (!TryFindManager(frame, out var endlessManager))
            {
                return;
            }
            var bossFilter = frame.Filter<CampaignBoss>();
            if (bossFilter.NextUnsafe(out EntityRef boss, out Quantum.CampaignBoss* _boss))
            {
                EntityUtils.TryGetStateMachine(frame, boss, out var _sm);
                _sm->Active = true;
                EntityUtils.TryGetPhysicsBody(frame, boss, out var _pb);
                _pb->Active = true;
            }
            GameTimeManager.RemoveSpeedModifier(frame, DialogueSpeedModifier.ID.Hash);
            StartMatch(frame);
        }
        public override void StartMatch(Frame frame)
        {
            if (!TryFindManager(frame, out var endlessManager))
            {
                return;
            }
            // When dialogue played, OnCampaignDialogueFinished has already woken the boss.
            if (!endlessManager->HasDialogue)
            {
                var bossFilter = frame.Filter<CampaignBoss>();
                if (bossFilter.NextUnsafe(out EntityRef boss, out Quantum.CampaignBoss* _boss))
                {
                    EntityUtils.TryGetStateMachine(frame, boss, out var _sm);
                    _sm->Active = true;
                    EntityUtils.TryGetPhysicsBody(frame, boss, out var _pb);
                    _pb->Active = true;
                }
            }
            if (SpeedRunnersBlastzone.TryFind(frame, out var blastzone))
            {
                blastzone->TimerSuddenDeath = false;
            }
            StartCharactersEntrance(frame);
            frame.Events.ShowCountdownBannerAnimation();
            // A new BossFightGameModeManager starts at BannerShow with WaitTimeToShowBanners on
            // its countdown, and PlayerStamina seeds PlayerStaminaBeforeHit.
            EntityRef entity = frame.Create();
            frame.Set(entity, new BossFightGameModeManager
            {
                CurrentState = BossFightState.BannerShow,
                CurrentCountdown = WaitTimeToShowBanners,
                PlayerStaminaBeforeHit = PlayerStamina
            });
            frame.Events.ResetPlayerHealthPointsHUD();
            frame.Events.ResetBossHealthPointsHUD();
        }

        public override void OnPlayingUpdate(Frame frame, BossFightGameModeManager* raceGameModeManager)
        {
            base.OnPlayingUpdate(frame, raceGameModeManager);
            if (!TryFindManager(frame, out var endlessManager))
            {
                return;
            }
            if (frame.TryResolveList(endlessManager->Plataforms, out var roomAnchors))
            {
                if (roomAnchors.Count == 0) return;
                // The last entry is the newest and furthest-right anchor, because
                // SpawnNextPlatform appends at the end and removes from the front.
                EntityRef maxPlataform = roomAnchors[roomAnchors.Count - 1];
                if (frame.Unsafe.TryGetPointer<Transform2D>(maxPlataform, out var transform))
                {
                    var filter = frame.Filter<SpeedRunnersCharacter, Transform2D>();
                    while (filter.NextUnsafe(out EntityRef entity, out var speedRunnersCharacter, out var _transform))
                    {
                        // A character triggers a spawn when its X exceeds anchorX -
                        // SpawnThreshold: with the anchor at X 100 and threshold 20, X 81 spawns
                        // and X 80 does not. The break limits this to one room per frame, and the
                        // new anchor becomes the next frame's reference.
                        if (!(_transform->Position.X > transform->Position.X - SpawnThreshold))
                        {
                            continue;
                        }
                        SpawnNextPlatform(frame, endlessManager);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Spawns one room: it creates an anchor at the next slot, instantiates each prototype of
        /// the chosen RoomConfig offset from that anchor, and tags each with RoomMember so
        /// DestroyRoom can find them later.
        /// </summary>
        void SpawnNextPlatform(Frame frame, EndlessGameModeManager* endlessManager)
        {
            if (RoomConfigs == null || RoomConfigs.Count == 0)
            {
                return;
            }
            int _roomIndex;
            // The first room is fixed to index 0; after that the frame's RNG keeps the choice
            // identical on every simulating client.
            if (endlessManager->SpawnedPlataforms == 0)
            {
                _roomIndex = 0;
            }
            else
            {
                _roomIndex = frame.RNG->Next(0, RoomConfigs.Count);
            }
            AssetRefRoomConfig roomConfig = RoomConfigs[_roomIndex];

            var asset = frame.FindAsset<RoomConfig>(roomConfig.Id);
            // A missing asset returns before the counter is bumped, so the next call tries the
            // same slot again.
            if (asset == null)
            {
                return;
            }
            // Y is fixed at -1. For example, with PlataformDistance 30 the third room
            // (SpawnedPlataforms 2) is anchored at (60, -1).
            FPVector2 position = new FPVector2(endlessManager->SpawnedPlataforms * PlataformDistance, -1);
            EntityRef anchor = frame.Create();
            frame.Add<Transform2D>(anchor);
            if (frame.Unsafe.TryGetPointer<Transform2D>(anchor, out var anchorTransform))
            {
                anchorTransform->Position = position;
            }
            var roomEntities = asset.Entities;
            foreach (var entity in roomEntities)
            {
                // Each member lands at the anchor position plus its offset projected onto XY.
                var position_ = position + entity.RelativePosition.XY;
                EntityRef _entity = frame.Create(entity.Prototype);
                if (frame.Unsafe.TryGetPointer<Transform2D>(_entity, out var transform))
                {
                    transform->Position = position_;
                }
                frame.Add(_entity, new RoomMember
                {
                    ParentRoom = anchor
                });
            }
            if (frame.TryResolveList(endlessManager->Plataforms, out var roomAnchors))
            {
                roomAnchors.Add(anchor);
                // Past the cap, the oldest room and its members are destroyed: with MaxPlataforms
                // 3, spawning a fourth room removes the first.
                if (roomAnchors.Count > MaxPlataforms)
                {
                    DestroyRoom(frame, roomAnchors[0]);
                    roomAnchors.RemoveAt(0);
                }
            }
            // Counts every room ever spawned, not just the live ones; it drives the X position, so
            // it must keep growing after old rooms are removed.
            endlessManager->SpawnedPlataforms += 1;
        }
        /// <summary>
        /// Unlike EscapeRoomGameMode.TryFindManager, this does not create a manager: it returns
        /// false until OnBossFightInfoSetup has run, and otherwise returns the first manager found.
        /// </summary>
        public static bool TryFindManager(Frame frame, out EndlessGameModeManager* endlessManager)
        {
            var endlessManagerFilter = frame.Filter<EndlessGameModeManager>();
            if (endlessManagerFilter.NextUnsafe(out EntityRef entity, out endlessManager))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns false on every path. Top and right edges never cause a knockout, because the
        /// character is pushed back and teleported instead; only other edges can cost stamina, and
        /// nothing happens once RoundLost is set.
        /// </summary>
        public override bool OnCharacterEnterBlastzone(Frame frame, BlastzoneEdge blastzoneEdge, EntityRef entity)
        {
            if (RoundLost)
            {
                return false;
            }

            EntityUtils.TryGetTransform(frame, entity, out var transform);
            EntityUtils.TryGetPhysicsBody(frame, entity, out var physicsBody);

            if (blastzoneEdge == BlastzoneEdge.Top)
            {
                if (Blastzone.TryFind(frame, out var blastZone) && transform != null && physicsBody != null)
                {
                    physicsBody->SetVelocityY(frame, -TopBlastzoneBouncePower);
                    // The new Y is the top edge plus half the ECB height, and X is unchanged.
                    PhysicsSystem.TeleportEntity(frame, entity, new FPVector2(transform->Position.X, blastZone->TopLeft.Y + (physicsBody->ECB.Size().Y * FP._0_50)));
                }
                return false;
            }
            if (blastzoneEdge == BlastzoneEdge.Right)
            {
                if (Blastzone.TryFind(frame, out var blastZone) && transform != null && physicsBody != null)
                {
                    physicsBody->SetVelocityX(frame, -RightBlastzoneBouncePower);
                    // The new X is the right edge plus half the ECB width, and Y is unchanged; the
                    // negative X velocity sends the character left.
                    PhysicsSystem.TeleportEntity(frame, entity, new FPVector2(blastZone->BottomRight.X + (physicsBody->ECB.Size().X * FP._0_50), transform->Position.Y));
                }
                return false;
            }
            if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out var speedRunnersCharacter) && 
                EntityUtils.TryGetStateMachine(frame, entity, out var stateMachine) && 
                EntityUtils.TryGetCombat(frame, entity, out var combat) && 
                EntityUtils.TryGetCombatStamina(frame, entity, out var stamina))
            {
                SpeedRunnersSettingsData settings = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
                // The knockout happens only once the character has spent
                // LastPlayerFramesInBlastzoneToKO frames in the blastzone.
                if (FrameCountUtils.IsFrameCounterComplete(speedRunnersCharacter->FramesInBlastzone, settings.LastPlayerFramesInBlastzoneToKO))
                {
                    // Intangibility skips the damage, but the KO events still fire.
                    if (!combat->HasIntangibility())
                        stamina->UpdateStamina(frame, entity, stamina->Stamina - BlastzoneDamage);
                    frame.Events.CharacterKnockout(transform->Position, false);
                    frame.Events.PlaySFX("event:/Sound Effects/UI/CharacterKO", transform->Position);

                    // With stamina left, the character is respawned at the centre of the freshly
                    // computed camera rect, set to idle, stopped, and has its moveset limiter
                    // reset. If any camera lookup fails, it stays where it is; at zero stamina,
                    // nothing is respawned here.
                    if (stamina->Stamina > 0)
                    {

                        if (CameraManager.TryFind(frame, out var cam)  && 
                            EntityUtils.TryGetTransform(frame, cam->Entity, out var camTrans) &&
                            frame.TryFindAsset<AssetRefCameraManagerData, CameraManagerData>(cam->CameraManagerData, out var camData) &&
                            frame.TryFindAsset<AssetRefGlobalCameraSettingsData, GlobalCameraSettingsData>(cam->GlobalSettingsData, out var globalCamData))
                        {

                            SimpleAABB newPlayableArea = camData.UpdateCameraRect(frame, globalCamData);
                            FPVector2 spawnPosition = newPlayableArea.Center;

                            PhysicsSystem.TeleportEntity(frame, entity, spawnPosition);
                            stateMachine->ChangeState(frame, IdleState.Hash, true);
                            physicsBody->SetVelocity(frame, FPVector2.Zero);

                            if (EntityUtils.TryGetMovesetLimiter(frame, entity, out var movesetLimiter))
                            {
                                movesetLimiter->Reset(frame, MovesetLimiterResetContext.FromLand);
                            }
                        }                       
                    }                   
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Scans every RoomMember entity, destroys those whose ParentRoom is the given anchor, then
        /// destroys the anchor itself, so the cost grows with the total number of live room
        /// members.
        /// </summary>
        void DestroyRoom(Frame frame, EntityRef anchorToDestroy)
        {
            var filter = frame.Filter<RoomMember>();
            while (filter.Next(out var entity, out RoomMember roomMember))
            {
                if (roomMember.ParentRoom == anchorToDestroy)
                {
                    frame.Destroy(entity);
                }
            }
            frame.Destroy(anchorToDestroy);
        }
        /// <summary>
        /// Defers to the base class.
        /// </summary>
        public void OnCampaignForceWin(Frame frame)
        {
            base.OnCampaignForceWin(frame);
        }
    }
}
