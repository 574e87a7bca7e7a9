/*
 * Holds the data for one attack: identity, hit rules, push back, angle settings, effect and sound
 * IDs, and optional conditions. Hit info, hit lag and angle are not computed here. Each method
 * hands the work to AttackDataValues, passing this attack and the combat settings so that
 * per-attack values can be combined with the defaults.
 */
using System;
using Photon.Deterministic;
using Quantum;
using Quantum.Inspector;
using static Quantum.SimulationConfig;

namespace Quantum
{
	[Serializable]
	public class AttackData
	{
		public HashString ID;
		public AttackDataValues AttackDataValues;

		public AttackVictimDirection VictimDirection;

		public HitBoxSpecialBehaviour HitBoxHorizontalBehaviour;
		public SpecialAnglePreset SpecialAngle;
		public FP Angle;

		public FP InstigatorPushBack;

		public bool Flinchless;
		public bool Unblockable;
		public bool Reversible;
		public bool CannotRebound;

		public bool Trascendence;

		public bool Trample;


		public bool UntechableIfGrounded;

		public bool OnlyHitGroundedTargets;
		public bool OnlyHitAirborneTargets;
		public bool OnlyHitOwner;
		public bool OnlyHitOwned;

		public HashString VFXID;
		public VFXPlayAttributes PlayAttributes;
		public HashString SFXEventName;
		public bool UpdateSoundPosition;

		/// <summary>
		/// These conditions are drawn in the inspector only while HasConditions is set, and
		/// LogicalOperator is drawn under the same rule.
		/// </summary>
		[DrawIf("HasConditions", 1, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public AdvancedCondition[] Conditions = new AdvancedCondition[0];
		public bool HasConditions;
		[DrawIf("HasConditions", 1, DrawIfCompareOperator.Equal, hideType: DrawIfHideType.Hide)]
		public AdvancedConditionLogicalOperator LogicalOperator;

		public HitInfo GenerateHitInfo(Frame frame, CombatSettingsData combatSettingsData, HitResult hitResult)
		{
			// Passes this attack in, so the values object can read fields such as Angle or the hit
			// flags.
			return AttackDataValues.GenerateHitInfo(frame, this, combatSettingsData, hitResult);
		}

		internal FP GetHitLagFrames(CombatSettingsData combatSettingsData)
		{
			// The attack's own on-hit base hit lag is combined with the default from the combat
			// settings, so an attack can take the default and change it.
			return AttackDataValues.HitLagBaseOnHit.Combine(combatSettingsData.DefaultAttackValues.HitLagBaseOnHit.Value);
		}

		internal unsafe FP GetAngle(Frame frame, CombatSettingsData combatSettingsData, Combat* instigator, Combat* victim, FPVector2 hitBoxPosition, int facingDirection)
		{
			// The facing direction and hitbox position are passed through unchanged, so the angle
			// result depends on which way the attacker faces.
			return AttackDataValues.CalculateAngle(frame, this, combatSettingsData, instigator, victim, hitBoxPosition, facingDirection);
		}
	}
}
