/*
 * Stores combat tuning values as one asset, covering damage cap, hitstun, directional influence,
 * grabs, blocking, teching, stamina and charge timing. Besides the plain fields it offers three
 * lookups: a DI angle chosen by knockback band, an angle snapped to a fixed step, and a per-attack
 * value override found by identifier hash. Each lookup reads only the asset's own fields and keeps
 * no other state.
 */
using System;
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
	[Serializable]
    public class CombatSettingsData : AssetObject
    {
		public static readonly HashString GrabSlotID = new HashString("GrabSlot");
		public static readonly HashString ItemSlotID = new HashString("ItemSlot");

		[Header("Stellar Data")]
		public AttackDataValues DefaultAttackValues;
		public AttackMultiplier[] AttackValueMultipliers = Array.Empty<AttackMultiplier>();

		public FP HitStunFramesMultiplier = 1;
		public FP HitStunFramesAdd = 0;
		public FP MaxKnockbackForJabLock = 5;
		public int PercentageDifferenceToClank = 3;
		public FP RedirectBiasAngleStep = 20;
		public FP MaxDamage = 999;

		[Header("Sakurai Settings")]
		public FP SakuraiMinKnockbackThreshold = 5;
		public FP SakuraiMaxKnockbackThreshold = 13;

		[Header("Autolink Settings")]
		public FP AutoLinkGroundedAngle = 80;
		public FP AutoLinkSpeedCapFrameCheck = 3;
		public FP AutoLinkSpeedCap = 3;

		[Header("DI / SDI / ASDI")]
		public FP DefaultDIAngle = 18;
		public DIForKnockback[] DIAngles = Array.Empty<DIForKnockback>();

		[Space(5)]
		public FP SDIThreshold = FP._0_50 + FP._0_20 + FP._0_10 + FP._0_05;
		public FP SDIMinAngleDifference = 25;
		/// <summary>
		/// Holds, in order, 0.30, 0.20, 0.15, 0.10 and 0.05.
		/// </summary>
		public FP[] SDIDistances = { FP._0_20 + FP._0_10, FP._0_20, FP._0_10 + FP._0_05, FP._0_10, FP._0_05 };

		public FP ASDIDistance = FP._0_20;

		[Header("Knockback Stack")]
		public FP KnockbackStackMultiplierThreshold = 8;
		public FP KnockbackStackIgnoreThreshold = 2;

		[Header("Stamina Settings")]
		public FP BaseDamageForKnockback = 20;
		public FP ExtraDamageForKnockbackIncreaseRate = 5;
		public FP MaxExtraDamageForKnockback = 50;
		public int ExtraDamageForKnockbackResetFrames = 20;

		[Header("Grabs")]
		public FP DefaultStaminaGrabFrames = 120;
		public FP DefaultGrabFrames = 90;
		public FP GrabFramesDamageMultiplier = 1;
		public FP GrabReboundHitLagFrames = 10;
		public FP GrabEscapeMinFrames = 19;
		public FP GrabButtonMashReducedFrames = 16;
		public FP DirectionMashReducedFrames = 12;

		[Space(5)]
		public InputFlag GrabEscapeButton;

		[Header("Respawn")]
		public FP RespawnWaitFrames = 120;

		[Header("Block & Tech")]
		public InputFlag BlockButton;

		[Space(5)]
		public int TechBufferFrames = 13;
		public int TechLockFrames = 25;

		[Space(5)]
		public int PerfectBlockFramesRange = 3;
		public int PerfectBlockLockFrames = 14;
		public int PerfectBlockStunFrames = 6;
		public int PerfectBlockInstigatorHitLagFrames = 14;
		public int PerfectBlockVictimHitLagFrames = 11;

		[Space(5)]
		public int BlockBreakHitLagFrames = 16;
		public int BlockBreakMinimumStun = 360;
		public FP BlockBreakExtraStunMultiplier = FP._1_50;

		[Space(5)]
		public FP MaxBlockStamina = 45;
		/// <summary>
		/// Works out to 0.135, and the recovery rate below to 0.072, both by FP division of
		/// integers.
		/// </summary>
		public FP BlockStaminaDecreaseRate = (FP)135 / 1000;
		public FP BlockStaminaRecoveryRate = (FP)72 / 1000;

		[Header("Charge Attacks")]
		public int GroundAttackMaxChargeFrames = 120;
		public int FramesToReleaseChargeGroundAttack = 210;
		public int AirAttackMaxChargeFrames = 90;
		public int FramesToReleaseChargeAirAttack = 120;

		/// <summary>
		/// Returns 1 whatever frame is passed.
		/// </summary>
		internal FP GetHitLagMultiplier(Frame frame) => 1;

		/// <summary>
		/// Scans every DIAngles entry and keeps the last one whose MaxKnockback is at or above the
		/// knockback, so list order decides, not the tightest bound. With entries {10, 15} and {20,
		/// 10}, knockback 8 matches both and yields 10, while knockback 25 matches none and yields
		/// DefaultDIAngle.
		/// </summary>
		public FP CalculateDIAngle(FP knockback)
		{
			var angle = FP._0;
			for (var i = 0; i < DIAngles.Length; i++)
			{
				if (DIAngles[i].MaxKnockback >= knockback)
				{
					angle = DIAngles[i].Angle;
				}
			}
			// Zero stands for no match, so an entry whose Angle is itself 0 also falls back to
			// DefaultDIAngle.
			if (angle == FP._0)
			{
				angle = DefaultDIAngle;
			}
			return angle;
		}

		/// <summary>
		/// Divides the normalized angle by RedirectBiasAngleStep, rounds to a whole step and
		/// multiplies back. With a step of 20, a normalized 47 gives 2.35, rounds to 2 and returns
		/// 40.
		/// </summary>
		public FP GetRedirectAngle(FP originalAngle)
		{
			var redirectIndex = FPMath.RoundToInt(MathUtils.NormalizedAngle(originalAngle) / RedirectBiasAngleStep);
			return redirectIndex * RedirectBiasAngleStep;
		}

		/// <summary>
		/// The first entry whose ID hash equals identifierHash wins. On no match, including an
		/// empty array, attackValues stays default and the result is false.
		/// </summary>
		public bool TryGetAttackMultiplier(int identifierHash, out AttackDataValues attackValues)
		{
			attackValues = default;

			for (int i = 0; i < AttackValueMultipliers.Length; i++)
			{
				var attackMultiplier = AttackValueMultipliers[i];

				if (attackMultiplier.ID.Hash == identifierHash)
				{
					attackValues = attackMultiplier.AttackValues;
					return true;
				}
			}

			return false;
		}
	}
}
