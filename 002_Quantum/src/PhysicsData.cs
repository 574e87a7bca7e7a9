/*
 * Tunable physics settings for one body: thin platform handling, ECB presets, air and ground
 * speed, acceleration and friction, and surface normal thresholds for walls and slopes. It also
 * covers crowd push forces, knockback decay, bounce, hit-stun overrides, and a notification mode
 * with a state hash for each floor, wall, ceiling and blastzone event. All numeric values are FP
 * fixed-point numbers from Photon's deterministic library. The only logic is TryGetECBPreset, a
 * first-match linear search by ID hash.
 */
using System;
using Photon.Deterministic;
using Quantum.Inspector;


namespace Quantum 
{
  [Serializable]
  public class PhysicsData : AssetObject
  {
	[Header("Thin Platform Settings")]
		[Tooltip("If true the thin platforms will be ignored")]
		public bool  IgnoreThinPlatformCompletely;
		[Tooltip("The body will be placed over the thin floor if the thin platform is located between the feet and center of gravity of the body, this is a multiplier to be applied to the center of gravity")]
		[DrawIf("IgnoreThinPlatformCompletely", false, compareOperator: DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public FP MinDistanceToStandOnThinPlatform = FP._0_20 * FP._0_20;
		
		public ECBPreset[] ECBPresets = new ECBPreset[0];
		
		[Header("Air Control")]
		[Tooltip("Entity's gravity")]
		public FP Gravity              = 32;
		[Tooltip("Max vertical speed while falling")]
		public FP FallSpeed            = 10;
		[Tooltip("Max horizontal speed in air")]
		public FP AirSpeed             = 5;
		[Tooltip("How fast will reach the max speed on air")]
		public FP AirAcceleration      = 16;
		[Tooltip("How fast will stop horizontal movement when no forces are applied on the air")]
		public FP AirFriction          = 5;
		[Tooltip("Min speed to apply air extra friction")]
		public FP AirExtraFrictionThresholdMax  = 10;
		[Tooltip("Max speed to apply air extra friction")]
		public FP AirExtraFrictionThresholdMin  = 7;
		[Tooltip("Air extra friction multiplier")]
		public FP AirExtraFrictionFactor        = 1;

		[Header("Ground Control")]
		[Tooltip("Max horizontal speed while walking slow")]
		public FP WalkSlowSpeed     = 3;
		[Tooltip("Max horizontal speed while walking fast")]
		public FP WalkFastSpeed     = 6;
		[Tooltip("Max horizontal speed while running")]
		public FP RunSpeed          = 8;
		[Tooltip("How fast will reach the max speed on the ground")]
		public FP GroundAcceleration = 25;
		[Tooltip("How fast will stop horizontal movement when no forces are applied on the ground")]
		public FP GroundFriction     = 24;
		[Tooltip("Min speed to apply ground extra friction")]
		public FP GroundExtraFrictionThresholdMax  = 10;
		[Tooltip("Max speed to apply ground extra friction")]
		public FP GroundExtraFrictionThresholdMin  = 7;
		[Tooltip("Ground extra friction multiplier")]
		public FP GroundExtraFrictionFactor        = 1;
		
		[Header("Surface Detection")]
		[Tooltip("Minimum surface normal to detect a wall")]
		public FP MinWallNormal        = (FP)90 / (FP)100;
		[Tooltip("Minimum surface normal to detect the ground")]
		public FP MinSlopeNormal       = (FP)70 / (FP)100;
		
		[Header("Crowd Push")]
		[Tooltip("Distance to push other physics bodies")]
		public FP CrowdPushRadius      = FP._0_25 + FP._0_20;
		[Tooltip("Max force to be applied when crowd pushing")]
		public FP CrowdPushMaxForce    = FP._2;
		[Tooltip("Min force to be applied when crowd pushing")]
		public FP CrowdPushMinForce    = FP._0_50;
		
		[Header("Others")]
		[Tooltip("How fast the entity will brake when is in a knockback state")]
		public FP KnockbackDecay       = 22;
		[Tooltip("How much the entity will bounce against surfaces")]
		public FP Restitution          = FP._1 - FP._0_10 - FP._0_05;
		[Tooltip("Minimum distance required to perform a bounce")]
		public FP MinMagnitudeForBounce = 12;
		
		[Header("Hit Stun")]
		[Tooltip("Gravity applied during the Hit Stun state")]
		public FP HitStunGravity = 32;
		[Tooltip("Fall Speed used during the Hit Stun state")]
		public FP HitStunFallSpeed = 10;
		[Tooltip("Air Friction applied during the Hit Stun state")]
		public FP HitStunAirFriction = 5;
		[Tooltip("Ground Friction applied during the Hit Stun state")]
		public FP HitStunGroundFriction = 24;

		/// <summary>
		/// Returns the first preset whose ID hash equals identifier. With no match or an empty
		/// array, it returns false and leaves preset at default.
		/// </summary>
		public bool TryGetECBPreset(int identifier, out ECBPreset preset)
		{
			preset = default;
			for (int i = 0; i < ECBPresets.Length; i++)
			{
				if (ECBPresets[i].ID.Hash == identifier)
				{
					preset = ECBPresets[i];
					return true;
				}
			}
			return false;
		}
		
		[Header("Events")]
		public StateNotificationMode OnTouchFloorNotificationMode;
			/// <summary>
			/// The state hash is hidden while its mode is 0, as for every event pair below.
			/// </summary>
			[DrawIf("OnTouchFloorNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
			public HashString OnTouchFloorState;
		public StateNotificationMode OnLeaveFloorNotificationMode;
			[DrawIf("OnLeaveFloorNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
			public HashString OnLeaveFloorState;
		public StateNotificationMode OnTouchLeftWallNotificationMode;
			[DrawIf("OnTouchLeftWallNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
			public HashString OnTouchLeftWallState;
		public StateNotificationMode OnTouchRightWallNotificationMode;
			[DrawIf("OnTouchRightWallNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
			public HashString OnTouchRightWallState;
		public StateNotificationMode OnTouchCeilingNotificationMode;
			[DrawIf("OnTouchCeilingNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
			public HashString OnTouchCeilingState;
		public StateNotificationMode OnEnterBlastzoneNotificationMode;
			[DrawIf("OnEnterBlastzoneNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
			public HashString OnEnterBlastzoneState;
  }
}
