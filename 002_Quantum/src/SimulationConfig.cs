/*
 * Holds the simulation's engine settings, references to the game's settings assets, and id-keyed
 * tables that lead to game modes, characters, pickup items and surface types. Each table lookup
 * scans its array in order and stops at the first entry whose id matches, so a duplicate id later
 * in an array is never reached. The matched entry's asset reference, or a settings reference, is
 * then resolved through the frame passed in. A missing entry gives false, null or
 * SurfaceType.Default, depending on the method.
 */
namespace Quantum {
  using System;
  using Quantum.Core;

  /// <summary>
  /// The simulation's setup asset (RuntimeConfig.SimulationConfig): engine settings, the game's
  /// settings assets and the lookup tables from ids to game modes, characters, pickup items and
  /// surface types.
  /// </summary>
  [Serializable]
  public class SimulationConfig : AssetObject {
    public FrameBase.EntitiesConfig Entities = new FrameBase.EntitiesConfig();
    public PhysicsCommon.Config Physics = new PhysicsCommon.Config();
    public Quantum.Navigation.Config Navigation = new Quantum.Navigation.Config();
    public SimulationConfigChecksumErrorDumpOptions ChecksumErrorDumpOptions;

    public Boolean ComputeRedirectsAndReflects;
    public Boolean ComputeHitBoxAgainstHitBox;

    /// <summary>
    /// These arrays start empty rather than null, so a config that never sets one still lets every
    /// lookup loop run zero times.
    /// </summary>
    public CollisionLayer[] DefaultCollisionLayer = new CollisionLayer[0];
    public CollisionLayer[] GroundLayers = new CollisionLayer[0];
    public CollisionLayer[] ThinPlatformLayers = new CollisionLayer[0];
    public CollisionLayer[] DynamicObjectLayers = new CollisionLayer[0];

    public AssetRefSpeedRunnersSettingsData SpeedRunnersSettings;
    public AssetRefGameplayInputSettingsData GameplayInputSettings;
    public AssetRefCombatSettingsData CombatSettings;
    public AssetRefGameSpeedModifiersData GameSpeedModifiers;
    public AssetRefStatusEffectsData StatusEffects;
    public AssetRefNPCSettingsData NPCSettings;
    public AssetRefPlayerSettings DefaultNPCPlayerSettings;

    public GameModeFile[] GameModes = new GameModeFile[0];
    public CharacterDataFile[] Characters = new CharacterDataFile[0];
    public PickupItemUsageDataFile[] PickupItemUsages = new PickupItemUsageDataFile[0];
    public PhysicsDataSurfaceType[] SurfaceTypes = new PhysicsDataSurfaceType[0];

    /// <summary>
    /// The game mode named by the match rules (RuntimeConfig.MatchRules.GameMode).
    /// </summary>
    public Boolean TryGetGameMode(Frame frame, out BaseGameMode gameMode) {
      // Cleared first so the out value is set on every return path, including the early return
      // when there are no match rules.
      gameMode = null;
      var rules = frame.RuntimeConfig.MatchRules;
      if (rules == null) {
        return false;
      }
      for (Int32 i = 0; i < GameModes.Length; ++i) {
        // Compares the listed mode ids with the match rules' mode. The first entry that matches
        // wins, and the loop breaks even if the asset does not resolve.
        if (GameModes[i].GameModeID == rules.GameMode) {
          gameMode = frame.FindAsset<BaseGameMode>(GameModes[i].GameModeAsset.Id);
          break;
        }
      }
      // Success is judged by the resolved asset, not by the match, so an id missing from GameModes
      // also gives false.
      return gameMode != null;
    }

    /// <summary>
    /// Null when no character has this id.
    /// </summary>
    public GameEntityData GetCharacterGameEntityData(Frame frame, HashString characterID) {
      for (Int32 i = 0; i < Characters.Length; ++i) {
        // The first character whose id matches is resolved. A later entry with the same id is
        // ignored.
        if (Characters[i].CharacterID == characterID) {
          return frame.FindAsset<GameEntityData>(Characters[i].Data.Id);
        }
      }
      return null;
    }

    /// <summary>
    /// Null when no pickup item has this id hash.
    /// </summary>
    public PickupItemUsageData GetPickupItemUsageData(Frame frame, Int32 itemID) {
      // The item id is compared as a plain Int32 with each entry's ID.
      for (Int32 i = 0; i < PickupItemUsages.Length; ++i) {
        if (PickupItemUsages[i].ID == itemID) {
          return frame.FindAsset<PickupItemUsageData>(PickupItemUsages[i].Data.Id);
        }
      }
      return null;
    }

    /// <summary>
    /// SurfaceType.Default for a material no surface type names.
    /// </summary>
    public SurfaceType GetSurfaceType(AssetRefPhysicsMaterial physicsMaterial) {
      for (Int32 i = 0; i < SurfaceTypes.Length; ++i) {
        // Only the asset ids are compared, and the first surface type naming this material's id is
        // returned.
        if (SurfaceTypes[i].PhysicsMaterialAsset.Id == physicsMaterial.Id) {
          return SurfaceTypes[i].SurfaceType;
        }
      }
      return SurfaceType.Default;
    }

    /// <summary>
    /// This accessor and the ones below resolve the reference through the frame on each call.
    /// Nothing is cached here.
    /// </summary>
    public SpeedRunnersSettingsData GetSpeedRunnersSettingsData(Frame frame) {
      return frame.FindAsset<SpeedRunnersSettingsData>(SpeedRunnersSettings.Id);
    }

    public GameplayInputSettingsData GetGameplayInputSettingsData(Frame frame) {
      return frame.FindAsset<GameplayInputSettingsData>(GameplayInputSettings.Id);
    }

    public CombatSettingsData GetCombatSettingsData(Frame frame) {
      return frame.FindAsset<CombatSettingsData>(CombatSettings.Id);
    }

    public GameSpeedModifiersData GetGameSpeedModifiersData(Frame frame) {
      return frame.FindAsset<GameSpeedModifiersData>(GameSpeedModifiers.Id);
    }

    public StatusEffectsData GetStatusEffectsData(Frame frame) {
      return frame.FindAsset<StatusEffectsData>(StatusEffects.Id);
    }

    public NPCSettingsData GetNPCSettingsData(Frame frame) {
      return frame.FindAsset<NPCSettingsData>(NPCSettings.Id);
    }

    public PlayerSettings GetDefaultNPCPlayerSettings(Frame frame) {
      return frame.FindAsset<PlayerSettings>(DefaultNPCPlayerSettings.Id);
    }
  }
}
