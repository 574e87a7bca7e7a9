/*
 * Holds one entity's combat configuration as a Quantum asset: hit filtering, hurtbox presets,
 * references to attack data pools, two knockback thresholds, weight, redirect and reflect flags,
 * ability toggles, and a notification mode paired with a state hash for each combat event. Its two
 * lookups both scan linearly by ID hash and return the first match. TryGetHurtBoxPreset reads the
 * local preset array. TryGetAttackData first resolves each pool reference through the frame and
 * then scans that pool, so a repeated ID resolves to its earliest occurrence.
 */
using System;
using Photon.Deterministic;
using Quantum.Inspector;


namespace Quantum 
{
  [Serializable]
  public class CombatData : AssetObject
  {
	  public EntityHitFilter HitFilter;
	  
	  /// <summary>
	  /// Defaults to an empty array, so a fresh asset's lookup loops run zero times and return
	  /// false.
	  /// </summary>
	  public HurtBoxPreset[] HurtBoxPresets = Array.Empty<HurtBoxPreset>();
	  
	  /// <summary>
	  /// These are asset references, not the pools themselves; TryGetAttackData resolves each one
	  /// on the frame at lookup time.
	  /// </summary>
	  public AssetRefAttackDatasPool[] AttackDataPools = Array.Empty<AssetRefAttackDatasPool>();
	  
	  public FP MaxKnockbackForFlinch;
	  public FP MaxKnockbackForFlop;

	  [Header("Combat State Events")]
	  public StateNotificationMode ReboundNotificationMode;
		  /// <summary>
		  /// The state hash is hidden in the inspector while its mode is 0. The same mode and state
		  /// pairing repeats for every event below.
		  /// </summary>
		  [DrawIf("ReboundNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString ReboundState;

	  [Space(5)]
	  public StateNotificationMode DownFlinchNotificationMode;
		  [DrawIf("DownFlinchNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString DownFlinchState;
	  [Space(5)]
	  
	  public StateNotificationMode FlinchNotificationMode;
		  [DrawIf("FlinchNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString FlinchState;
	  [Space(5)]
	  
	  public StateNotificationMode FlopNotificationMode;
		  [DrawIf("FlopNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString FlopState;
	  [Space(5)]
	  
	  public StateNotificationMode LaunchedNotificationMode;
		  [DrawIf("LaunchedNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString LaunchedState;
	  [Space(5)]
	  
	  public StateNotificationMode RedirectedNotificationMode;
		  [DrawIf("RedirectedNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString RedirectedState;
	  [Space(5)]
	  
	  public StateNotificationMode ReflectedNotificationMode;
		  [DrawIf("ReflectedNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString ReflectedState;
	  [Space(5)]
	  
	  public StateNotificationMode HitNotificationMode;
		  [DrawIf("HitNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString HitState;
	  [Space(5)]
	  
	  public StateNotificationMode HurtNotificationMode;
		  [DrawIf("HurtNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString HurtState;
	  [Space(5)]
	  
	  public StateNotificationMode BlockBreakNotificationMode;
		  [DrawIf("BlockBreakNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString BlockBreakState;
	  [Space(5)]
	  
	  public StateNotificationMode StaminaDepletedNotificationMode;
		  [DrawIf("StaminaDepletedNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString StaminaDepletedState;
	  [Space(5)]
	  
	  public StateNotificationMode KnockedOutNotificationMode;
		  [DrawIf("KnockedOutNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString KnockedOutState;
	  [Space(5)]
	  
	  public StateNotificationMode RespawnNotificationMode;
		  [DrawIf("RespawnNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		  public HashString RespawnState;

	  public FP Weight;
	  
	  public bool RedirectedByAnything;
	  
	  public bool CanBeRedirected;
	  public bool CanBeReflected;
	  
	  [Header("Extensions")]
	  public bool CanBlock;
	  public bool CanTech;
	  public bool CanChargeAttacks;
	  public bool CanUseArmor;
	  public bool CanUseDI;
	  public bool CanStatusEffectsModifiersBeApplied;

	  /// <summary>
	  /// Compares identifier with each preset's ID hash in array order and returns the first match.
	  /// With no match or an empty array, preset stays default and the method returns false.
	  /// </summary>
	  public bool TryGetHurtBoxPreset(int identifier, out HurtBoxPreset preset)
	  {
		  preset = default;
		  
		  for (int i = 0; i < HurtBoxPresets.Length; i++)
		  {
			  if (HurtBoxPresets[i].ID.Hash == identifier)
			  {
				  preset = HurtBoxPresets[i];
				  return true;
			  }
		  }
		  
		  return false;
	  }

	  /// <summary>
	  /// Walks the pools in array order and the entries within each pool. A reference the frame
	  /// cannot resolve is skipped and the search moves to the next pool. The first entry whose ID
	  /// hash equals attackDataID wins, so pool order decides between duplicates. Cost grows with
	  /// the total number of entries across all pools.
	  /// </summary>
	  public bool TryGetAttackData(Frame frame, int attackDataID, out AttackData attackData)
	  {
		  // Set before searching, so callers get null whenever the method returns false.
		  attackData = null;
		  
		  for (int i = 0; i < AttackDataPools.Length; i++)
		  {
			  if (frame.TryFindAsset(AttackDataPools[i], out AttackDatasPool attackDataPool))
			  {
				  for (int j = 0; j < attackDataPool.AttackDatas.Length; j++)
				  {
					  if (attackDataID == attackDataPool.AttackDatas[j].ID.Hash)
					  {
						  attackData = attackDataPool.AttackDatas[j];
						  return true;
					  }
				  }
			  }
		  }
		  
		  return false;
	  }
  }
}
