/*
 * Runs a timed collecting match on the race framework. Treasures carrying a Value spawn over time,
 * and hits from listed attacks move score between characters. OnLoadingFinished creates the
 * CollectorsGameModeManager, which holds the remaining time, the spawn timer, the used spawn areas
 * and the finished flag. OnPlayingUpdate counts that time down, spawns treasures and calls
 * OnMatchEnd at zero. OnMatchEnd ranks characters by score, then by distance travelled, and
 * finishes the race with the top entry as winner.
 */
namespace Quantum {

	using System.Collections.Generic;
	using Photon.Deterministic;

	[System.Serializable()]
	public class CollectorsGameMode : RaceGameMode {

		/// <summary>
		/// Starting value of RemainingMatchTime, which is counted down by unscaled delta time on
		/// each playing update.
		/// </summary>
		public FP MatchTime = 240;
		/// <summary>
		/// Interval the spawn timer is reset to after every spawn attempt, including attempts
		/// skipped because the cap was reached.
		/// </summary>
		public FP TreasureSpawnRate = 5;
		/// <summary>
		/// Cap on CollectorTreasure and ItemBox entities counted together; a spawn attempt is
		/// skipped at or above it.
		/// </summary>
		public int MaxTreasures = 10;

		/// <summary>
		/// Weighted table: an entry's chance is its Weight divided by the sum of all weights.
		/// </summary>
		public TreasureWeightElement[] Treasures = new TreasureWeightElement[0];
		/// <summary>
		/// Attack IDs whose hits change collector score. Only the first entry matching a hit is
		/// applied.
		/// </summary>
		public CollectorAttackData[] AttackDatasToDropTreasures = new CollectorAttackData[0];

		/// <summary>
		/// Unlike the campaign lookup, this does not create a manager. It fails until
		/// OnLoadingFinished has made one.
		/// </summary>
		public unsafe static bool TryFindCollectorsModeManager(Frame frame, out CollectorsGameModeManager* collectorsManager) {
			ComponentFilter<CollectorsGameModeManager> filter = frame.Filter<CollectorsGameModeManager>();

			if (filter.NextUnsafe(out EntityRef entity, out collectorsManager)) {
				return true;
			}

			return false;
		}

		public override unsafe void OnLoadingFinished(Frame frame) {
			base.OnLoadingFinished(frame);

			// A manager entity is created each time loading finishes, starting with the full
			// MatchTime.
			EntityRef managerEntity = frame.Create();
			CollectorsGameModeManager collectorsManager = new CollectorsGameModeManager();
			collectorsManager.RemainingMatchTime = MatchTime;

			frame.Set(managerEntity, collectorsManager);

			// > Destroy Item Boxes
			var itemBoxFilter = frame.Filter<ItemBox>();

			// Item boxes present at load are removed; any that appear later still count toward
			// MaxTreasures.
			while (itemBoxFilter.Next(out var e, out var c)) {
				EntityUtils.DestroyEntity(frame, e);
			}

			if (CameraManager.TryFind(frame, out CameraManager* cameraManager)) {
				cameraManager->ExcludeAsVisibilitySource = true;
			}
		}

		public override void OnCharacterSpawn(Frame frame, EntityRef entity, CharacterSpawnData characterSpawnData) {
			base.OnCharacterSpawn(frame, entity, characterSpawnData);

			// Every spawned character starts at zero score, and frame.Set replaces any collector
			// data already on the entity.
			frame.Set(entity, new CollectorCharacter() {
				Entity = entity,
				Score = 0
			});
		}

		public override unsafe void OnCharacterHurt(Frame frame, EntityRef characterEntity, int attackDataID) {
			for (int i = 0; i < AttackDatasToDropTreasures.Length; i++) {
				CollectorAttackData collectorAttackData = AttackDatasToDropTreasures[i];

				// The loop stops at the first matching entry, whether or not its score change went
				// through.
				if (attackDataID == collectorAttackData.AttackData) {
					if (!EntityUtils.TryGetCollectorCharacter(frame, characterEntity, out CollectorCharacter* characterCollector)) {
						break;
					}

					if (collectorAttackData.FlipScores) {
						// FlipScores swaps the victim's score with the instigator's. The hit's
						// Instigator is first mapped to its owning character through its Combat.
						if (!EntityUtils.TryGetCombat(frame, characterEntity, out Combat* combat)) {
							break;
						}

						if (!EntityUtils.TryGetCombat(frame, combat->LastReceivedHit.Instigator, out Combat* instigatorCombat)) {
							break;
						}

						EntityRef instigator = instigatorCombat->GetCharacterOwnerEntity(frame);

						if (!EntityUtils.TryGetCollectorCharacter(frame, instigator, out CollectorCharacter* instigatorCharacterCollector)) {
							break;
						}

						int aux = characterCollector->Score;
						characterCollector->Score = instigatorCharacterCollector->Score;
						instigatorCharacterCollector->Score = aux;

						frame.Events.OnCollectorScoreUpdate(characterEntity, characterCollector->Score);
						frame.Events.OnCollectorScoreUpdate(instigator, instigatorCharacterCollector->Score);
					} else {
						// > Victim
						bool addScoreToInstigator = characterCollector->Score > 0;
						// The loss clamps at zero. A score of 3 with ScoreToLoseOnVictim 5 ends at
						// 0, yet the instigator still gains the full ScoreToEarnOnInstigator.
						characterCollector->Score -= collectorAttackData.ScoreToLoseOnVictim;

						if (characterCollector->Score <= 0) {
							characterCollector->Score = 0;
						}
						frame.Events.OnCollectorScoreUpdate(characterEntity, characterCollector->Score);

						// > Victim Instigator
						if (!addScoreToInstigator) {
							break;
						}

						if (!EntityUtils.TryGetCombat(frame, characterEntity, out Combat* victimCombat)) {
							break;
						}

						if (!EntityUtils.TryGetCombat(frame, victimCombat->LastReceivedHit.Instigator, out Combat* instigatorCombat)) {
							break;
						}

						EntityRef instigatorEntity = instigatorCombat->GetCharacterOwnerEntity(frame);

						if (!EntityUtils.TryGetCollectorCharacter(frame, instigatorEntity, out CollectorCharacter* instigatorCharacterCollector)) {
							break;
						}

						instigatorCharacterCollector->Score += collectorAttackData.ScoreToEarnOnInstigator;
						frame.Events.OnCollectorScoreUpdate(instigatorEntity, instigatorCharacterCollector->Score);
					}

					break;
				}
			}
		}

		public override unsafe void OnPlayingUpdate(Frame frame, RaceGameModeManager* raceGameModeManager) {
			base.OnPlayingUpdate( frame, raceGameModeManager);

			// Nothing runs before the manager exists or after MatchFinished is set, so this update
			// reaches OnMatchEnd only once.
			if (!TryFindCollectorsModeManager(frame, out CollectorsGameModeManager* collectorsManager)) {
				return;
			}

			if (collectorsManager->MatchFinished) {
				return;
			}

			FP deltaTime = GameTimeManager.UnscaledDeltaTime(frame);

			// Reaching zero ends the match before any spawn can happen in this update.
			collectorsManager -> RemainingMatchTime -= deltaTime;
			if (collectorsManager->RemainingMatchTime <= 0) {
				OnMatchEnd(frame);
				return;
			}

			// > Treasure Spawn
			collectorsManager->NextTreasureSpawnTimer -= deltaTime;
			// The timer is reset before the cap check, so a skipped attempt still waits a full
			// TreasureSpawnRate.
			if (collectorsManager->NextTreasureSpawnTimer <= 0) {
				collectorsManager->NextTreasureSpawnTimer = TreasureSpawnRate;

				// Existing treasures and item boxes are counted together against MaxTreasures.
				int currentTreasuresAmount = 0;

				ComponentFilter<CollectorTreasure> collectorTreasureFilter = frame.Filter<CollectorTreasure>();
				while (collectorTreasureFilter.NextUnsafe(out var entity, out var treasure)) {
					currentTreasuresAmount++;
				}

				ComponentFilter<ItemBox> itemBoxFilter = frame.Filter<ItemBox>();
				while (itemBoxFilter.NextUnsafe(out var entity, out var itemBox)) {
					currentTreasuresAmount++;
				}

				// > Treasures
				if (currentTreasuresAmount >= MaxTreasures) {
					return;
				}

				// Reset Spawn Areas Used if all are Used.
				List<EntityRef> spawnAreas = new List<EntityRef>();
				List<EntityRef> validSpawnAreas = new List<EntityRef>();

				// Used areas are tracked by entity index in a frame hash set; if that set cannot
				// be resolved, no spawn happens.
				if (!frame.TryResolveHashSet<int>(collectorsManager->SpawnAreasUsed, out var spawnsUsed)) {
					return;
				}

				ComponentFilter<CollectorsTreasureSpawnArea> areaFilter = frame.Filter<CollectorsTreasureSpawnArea>();
				while (areaFilter.NextUnsafe(out var areaEntity, out var area)) {
					spawnAreas.Add(areaEntity);

					if (!spawnsUsed.Contains(areaEntity.Index)) {
						validSpawnAreas.Add(areaEntity);
					}
				}

				// Areas repeat only after every area has been used once in the current cycle.
				if (validSpawnAreas.Count == 0) {
					spawnsUsed.Clear();
					validSpawnAreas = spawnAreas;
				}

				// Random is called with Count - 1 as its max and used as an inclusive index range.
				int randomAreaIndex = MathUtils.Random(frame, 0, validSpawnAreas.Count - 1);
				EntityRef spawnArea = validSpawnAreas[randomAreaIndex];

				if (!EntityUtils.TryGetCollectorsTreasureSpawnArea(frame, spawnArea, out CollectorsTreasureSpawnArea* collectorsTreasureSpawnArea)) {
					return;
				}

				if (!EntityUtils.TryGetTransform(frame, spawnArea, out Transform2D* spawnAreaTransform)) {
					return;
				}

				// > Mark Spawn Area as Used
				spawnsUsed.Add(spawnArea.Index);

				// > Get Treasure based on Weight
				int totalWeight = 0;
				for (int i = 0; i < Treasures.Length; i++) {
					totalWeight += Treasures[i].Weight;
				}

				// Picks a roll in 0..totalWeight-1 and takes the first entry whose running sum
				// exceeds it; with weights 3 and 1, rolls 0-2 give the first and 3 the second.
				int weightIndex = MathUtils.Random(frame, 0, totalWeight - 1);

				// The running sum restarts for the selection pass.
				totalWeight = 0;
				TreasureWeightElement weightElement = new TreasureWeightElement();
				for (int i = 0; i < Treasures.Length; i++) {
					weightElement = Treasures[i];

					totalWeight += weightElement.Weight;
					if (weightIndex < totalWeight) {

						// > Get Spawn Asset
						if (!frame.TryFindAsset(weightElement.GameEntityData, out GameEntityData data)) {
							break;
						}

						// > Pick Position
						FPVector2 position = spawnAreaTransform->Position;
						// The offset is random within the area's box: X runs from TopLeft.X to
						// BottomRight.X, and Y from BottomRight.Y up to TopLeft.Y. The offset is
						// added to the area's position.
						position.X += MathUtils.Random(frame, collectorsTreasureSpawnArea->TopLeft.X, collectorsTreasureSpawnArea->BottomRight.X);
						position.Y += MathUtils.Random(frame, collectorsTreasureSpawnArea->BottomRight.Y, collectorsTreasureSpawnArea->TopLeft.Y);

						// > Spawn Item
						EntityRef spawnedEntity = SpawnUtils.SpawnEntity(frame, data, position, weightElement.CostumeIndex);
						
						if (!EntityUtils.TryGetCollectorTreasure(frame, spawnedEntity, out CollectorTreasure* collectorTreasure)) {
							break;
						}

						// The spawned treasure's worth comes from the chosen table entry.
						collectorTreasure->Value = weightElement.Value;
						break;
					}
				}
			}
		}

		public override unsafe void OnMatchEnd(Frame frame) {

			// Sorted by insertion: higher Score comes first, and on equal Score the longer
			// DistanceTraveled comes first. A full tie keeps the earlier-visited character ahead.
			// Example: A (score 5, distance 10) then B (score 5, distance 20) gives B, A.
			List<CollectorCharacterPlacementEntry> rankScoreList = new List<CollectorCharacterPlacementEntry>();
			
			ComponentFilter<SpeedRunnersCharacter, CollectorCharacter> collectorCharacterFilter = frame.Filter<SpeedRunnersCharacter, CollectorCharacter>();

			while (collectorCharacterFilter.NextUnsafe(out var entity, out var speedRunnersCharacter, out var collectorCharacter)) {
				bool added = false;
				for (int i = 0; i < rankScoreList.Count; i++) {
					var rankScoreElem = rankScoreList[i];

					if (collectorCharacter->Score > rankScoreElem.Score) {
						rankScoreList.Insert(i, new CollectorCharacterPlacementEntry(entity, collectorCharacter->Score, speedRunnersCharacter->DistanceTraveled));
						added = true;
						
						break;
					} else if (collectorCharacter->Score == rankScoreElem.Score) {
						if (speedRunnersCharacter->DistanceTraveled > rankScoreElem.DistanceTraveled) {
							rankScoreList.Insert(i, new CollectorCharacterPlacementEntry(entity, collectorCharacter->Score, speedRunnersCharacter->DistanceTraveled));
							added = true;

							break;
						}
					}
				}

				if (!added) {
					rankScoreList.Add(new CollectorCharacterPlacementEntry(entity, collectorCharacter->Score, speedRunnersCharacter->DistanceTraveled));
				}
			}

			// The first ranked entry wins. Rank is 1-based in list order.
			EntityRef winnerEntity = rankScoreList[0].Entity;
			for (int i = 0; i < rankScoreList.Count; i++) {

				if (EntityUtils.TryGetSpeedRunnersCharacter(frame, rankScoreList[i].Entity, out SpeedRunnersCharacter* speedRunnersCharacter)) {
					speedRunnersCharacter->Rank = i + 1;
				}
			}

			if (EntityUtils.TryGetPlayerStats(frame, winnerEntity, out PlayerStats* playerStats)) {
				// The winner's RoundsWon is set to a fixed 3 rather than incremented.
				playerStats->RoundsWon = 3;
			}

			if (TryFindCollectorsModeManager(frame, out CollectorsGameModeManager* collectorsManager)) {
				// MatchFinished stops OnPlayingUpdate from counting time or spawning treasures.
				collectorsManager->MatchFinished = true;
			}

			DisablePlayersInput(frame);
			DisableNPCs(frame);

			SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

			GameTimeManager.AddSpeedModifier(frame, SlowdownTimeModifier);

			if (RaceGameMode.TryFindRaceModeManager(frame, out RaceGameModeManager* raceGameModeManager)) {
				// > Return to Main Menu
				raceGameModeManager->CurrentState = RaceState.RaceFinished;
				raceGameModeManager->CurrentCountdown = WaitTimeToReturnToMainMenu;

				GeneralCharacterEvents.OnMatchVictory(frame, winnerEntity);

				frame.Events.NotifyRaceEnd(frame);
			}
		}

		/// <summary>
		/// The empty body replaces the base knockout handling with nothing in this mode.
		/// </summary>
		public override void OnCharacterKnockOut(Frame frame, EntityRef entity) {
		}
	}

	/// <summary>
	/// Snapshot of one character's ranking keys, used while ordering the end-of-match list.
	/// </summary>
	public struct CollectorCharacterPlacementEntry {
		public EntityRef Entity;
		public int Score;
		public FP DistanceTraveled;

		public CollectorCharacterPlacementEntry(EntityRef entity, int score, FP distanceTraveled) {
			this.Entity = entity;
			this.Score = score;
			this.DistanceTraveled = distanceTraveled;
		}
	}
}
