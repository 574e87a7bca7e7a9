/*
 * Base asset for game modes in a Quantum deterministic simulation, offering virtual hooks for
 * match events that subclasses override. It also offers default helpers that count living players
 * and teams, pick spawn points, and switch characters, input and NPCs on or off. Loading attaches
 * a BaseGameModeManager component to the global managers entity. HasMatchEnded later finds that
 * component through TryFindBaseGameModeManager and reads its MatchEnded flag. Both alive counts go
 * through IsCharacterAlive, which returns false here, so they are zero unless a subclass overrides
 * it.
 */
using System;
using System.Collections.Generic;
using Photon.Deterministic;

namespace Quantum {
	[Serializable]
	public abstract class BaseGameMode : AssetObject {
		public virtual unsafe void OnLoadingFinished(Frame frame) {
			// Adds a new manager component to the managers entity, which
			// TryFindBaseGameModeManager and HasMatchEnded then look up. An override that skips
			// this base call leaves no manager, so HasMatchEnded returns false.
			frame.Set(frame.Global->ManagersEntity, new BaseGameModeManager());
		}

		public virtual void OnMatchEnd(Frame frame) {
		}

		public virtual void OnCharacterSpawn(Frame frame, EntityRef entity, CharacterSpawnData characterSpawnData) {
		}

		public virtual void OnCharacterDamageUpdate(Frame frame, EntityRef entity, FP newDamageValue) {
		}

		public virtual void OnCharacterStaminaUpdate(Frame frame, EntityRef entity, FP newStaminaValue) {
		}

		public virtual void OnCharacterKnockOut(Frame frame, EntityRef entity) {
		}

		//True prevents the character to be destroyed, false enables defaul destruction process
		public virtual bool OnCharacterEnterBlastzone(Frame frame, BlastzoneEdge blastzoneEdge, EntityRef entity) {
			return true;
		}
		
		public virtual void OnUpdate(Frame frame) {
		}

		public virtual bool IsCharacterAlive(Frame frame, EntityRef characterEntity) {
			// The default treats every character as not alive, so GetPlayersAliveAmount and
			// GetTeamsAliveAmount both return 0 unless this is overridden.
			return false;
		}

		public virtual int GetPlayersAliveAmount(Frame frame) {
			int aliveCharacters = 0;

			// Only main characters are counted; for example, four main characters of which three
			// pass IsCharacterAlive give 3.
			List<EntityRef> characterList = CharacterUtils.GetAllPlayableMainCharacters(frame);

			foreach (EntityRef characterEntity in characterList) {
				if (IsCharacterAlive(frame, characterEntity)) {
					++aliveCharacters;
				}
			}
			
			return aliveCharacters;
		}

		public virtual unsafe int GetTeamsAliveAmount(Frame frame) {
			List<EntityRef> characterList = CharacterUtils.GetAllPlayableMainCharacters(frame);
			List<int> teamsAliveInGame = new List<int>();

			for(int i = 0; i < characterList.Count; i++) {
				// A team is added once however many of its members are alive, and alive characters
				// without a Teams component are skipped. For example, alive characters on teams 0,
				// 0 and 1 give the list {0, 1} and a result of 2.
				if (IsCharacterAlive(frame, characterList[i]) 
					&& EntityUtils.TryGetTeams(frame, characterList[i], out Teams* characterTeamsData)
					&& (teamsAliveInGame.IndexOf(characterTeamsData->TeamIndex) == -1)) {

					teamsAliveInGame.Add(characterTeamsData->TeamIndex);
				}
			}

			return teamsAliveInGame.Count;
		}
		
		public virtual unsafe bool HasMatchEnded(Frame frame) {
			// Returns false both when no manager component exists and when MatchEnded is false.
			return TryFindBaseGameModeManager(frame, out BaseGameModeManager* baseGameModeManager) && (bool)baseGameModeManager->MatchEnded;
		}

		public virtual unsafe bool TryGetSpawnPoint(Frame frame, HashString spawnPointID, bool adjustedToFloor, out FPVector2 spawnPosition, out int facingDirection,
			int spawnOrder = -1, bool random = false) {
			
			// Outputs are set before any search so they hold a zero position and facing 1 even
			// when the method returns false.
			spawnPosition = FPVector2.Zero;
			facingDirection = 1;

			ComponentFilter<Transform2D, SpawnPoint> ecsFilter = frame.Filter<Transform2D, SpawnPoint>();

			List<SpawnPoint> spawnPointList = new List<SpawnPoint>();
			List<FPVector2> spawnPositionList = new List<FPVector2>();

			// Keeps every spawn point whose ID matches and, unless spawnOrder is -1, whose Order
			// equals spawnOrder; -1 accepts any order. Positions are stored at the same index as
			// their spawn point.
			while (ecsFilter.NextUnsafe(out EntityRef entity, out Transform2D* baseTransform, out SpawnPoint* baseSpawnPoint)) {
				if (baseSpawnPoint->ID != spawnPointID) {
					continue;
				}

				if (spawnOrder != -1) {
					if(spawnOrder != baseSpawnPoint->Order) {
						continue;
					}
				}

				spawnPointList.Add(*baseSpawnPoint);
				spawnPositionList.Add(baseTransform->Position);
			}
			
			if (spawnPointList.Count > 0) {
				// Without random, the first match in filter iteration order is used.
				int spawnPointIndex = 0;

				if(random) {
					// Passes 0 and Count - 1 as bounds, for example 0 and 2 when three points
					// match.
					spawnPointIndex = MathUtils.Random(frame, 0, spawnPointList.Count - 1);
				}

				SpawnPoint baseSpawnPoint = spawnPointList[spawnPointIndex];
				
				spawnPosition = spawnPositionList[spawnPointIndex];

				if (baseSpawnPoint.FacingDirection == SpawnPointDirection.Left) {
					facingDirection = -1;
				}
			}
			else {
				// The error is logged only while Global->LoadingFinished is false; after loading,
				// a missing point just returns false.
				if (!frame.Global->LoadingFinished) {
					Utils.PrintError(frame, "No spawn point found with ID " + spawnPointID.Value + " and Order " + spawnOrder.ToString());
				}

				return false;
			}

			if (adjustedToFloor) {
				FPVector2 linecastStart = spawnPosition;
				FPVector2 linecastEnd = linecastStart - new FPVector2(0, 10);

				int floorLayerMask = PhysicsUtils.GetFloorLayerMask(frame, false);

				LinecastHitInfo linecastHitInfo = PhysicsSystem.ComplexLinecast(frame, EntityRef.None, linecastStart, linecastEnd, linecastStart,
					floorLayerMask, false);

				if (linecastHitInfo.Hit != null) {
					spawnPosition = linecastHitInfo.Hit.Value.Point;
				}
			}

			return true;
		}

		public virtual unsafe void EnableCharacters(Frame frame, bool inputEnabled) {
			List<EntityRef> characterList = CharacterUtils.GetAllPlayableCharacters(frame);

			for (int i = 0; i < characterList.Count; i++) {
				if (EntityUtils.TryGetStellarCharacter(frame, characterList[i], out StellarCharacter* character)) {
					// Only characters whose PartnerCharacterIndex is 0 are enabled here; the rest
					// are skipped.
					if(character->PartnerCharacterIndex == 0) {
						EnableCharacter(frame, characterList[i], inputEnabled);
					}
				}
			}
				
			// The event is raised only when enabling input; when inputEnabled is false,
			// EnableCharacter has already disabled each input buffer.
			if (inputEnabled) {
				frame.Events.OnPlayersInputEnabled();
			}
		}

		public virtual unsafe void CheckAllCharactersAreEnabled(Frame frame) {
			List<EntityRef> characterList = CharacterUtils.GetAllPlayableCharacters(frame);

			for (int i = 0; i < characterList.Count; i++) {
				// Targets characters whose physics body is inactive and which also have
				// StellarCharacter and GameEntity components. The log needs the entity data asset,
				// but Enable runs either way.
				if (EntityUtils.TryGetStellarCharacter(frame, characterList[i], out StellarCharacter* character) 
					&& EntityUtils.TryGetPhysicsBody(frame, characterList[i], out PhysicsBody* characterPhysicsBody)
					&& (!characterPhysicsBody->Active)
					&& EntityUtils.TryGetGameEntity(frame, characterList[i], out GameEntity* characterGameEntity)) {
					if (frame.TryFindAsset(characterGameEntity->GameEntityData, out GameEntityData characterEntityData)) {
						Utils.PrintCustomLogMessage(frame, "Detected an inactive character, enabling it by force. Character: " + characterEntityData.EntityName);
					}

					characterGameEntity->Enable(frame);
				}
			}
		}

		public virtual unsafe void EnableCharacter(Frame frame, EntityRef characterEntity, bool inputEnabled) {
			if (EntityUtils.TryGetGameEntity(frame, characterEntity, out GameEntity* characterGameEntity)) {
				characterGameEntity->Enable(frame);
			}
			
			// Input buffers are touched only to disable them; enabling a character does not
			// re-enable its input, which EnablePlayersInput does.
			if (!inputEnabled && EntityUtils.TryGetInputBuffer(frame, characterEntity, out InputBuffer* characterInputBuffer)) {
				characterInputBuffer->Disable();
			}
		}

		public virtual unsafe void EnablePlayersInput(Frame frame) {
			List<EntityRef> characterList = CharacterUtils.GetAllPlayableCharacters(frame);
			
			for(int i = 0; i < characterList.Count; i++) {
				if(EntityUtils.TryGetInputBuffer(frame, characterList[i], out InputBuffer* characterInputBuffer)) {
					characterInputBuffer->Enable();
				}
			}
			
			// Raised even when no character had an input buffer.
			frame.Events.OnPlayersInputEnabled();
		}

		/// <summary>
		/// Unlike EnablePlayersInput, this is not virtual and raises no event.
		/// </summary>
		public unsafe void DisablePlayersInput(Frame frame) {
			List<EntityRef> characterList = CharacterUtils.GetAllPlayableCharacters(frame);

			for (int i = 0; i < characterList.Count; i++) {
				if (EntityUtils.TryGetInputBuffer(frame, characterList[i], out InputBuffer* characterInputBuffer)) {
					characterInputBuffer->Disable();
				}
			}
		}

		public unsafe void FocusCamera(Frame frame) {
			if (CameraManager.TryFind(frame, out CameraManager* cameraManager)) {
				cameraManager->ForceUpdate(frame);
			}
		}

		public unsafe void EnableNPCs(Frame frame) {
			List<EntityRef> characterList = CharacterUtils.GetAllPlayableCharacters(frame);

			for (int i = 0; i < characterList.Count; i++) {
				// Only entries with a StellarNPC component are changed; other playable characters
				// are left as they are.
				if (EntityUtils.TryGetStellarNPC(frame, characterList[i], out StellarNPC* character)) {
					character->Enable();
				}
			}
		}

		public unsafe void DisableNPCs(Frame frame) {
			List<EntityRef> characterList = CharacterUtils.GetAllPlayableCharacters(frame);

			for (int i = 0; i < characterList.Count; i++) {
				if (EntityUtils.TryGetStellarNPC(frame, characterList[i], out StellarNPC* character)) {
					character->Disable();
				}
			}
		}

		public static unsafe bool TryFindBaseGameModeManager(Frame frame, out BaseGameModeManager* baseGameModeManager) {
			ComponentFilter<BaseGameModeManager> baseGameModeManagerList = frame.Filter<BaseGameModeManager>();

			// Only the first manager found by the filter is returned.
			if (baseGameModeManagerList.NextUnsafe(out _, out baseGameModeManager)) {
				return true;
			}

			return false;
		}
	}
}
