/*
 * Describes how an entity grabs and is grabbed. It sets the joint that anchors an in-place grab
 * and a carry, plus position and rotation offsets, grab mode and direction. It also names the
 * state to notify on grab, release, hurt, drop, throw and use. The DrawIf attributes only change
 * which fields the inspector shows, and every value is stored either way. GetGrabOffset is the
 * only logic: it returns either the shared offsets or an entry specific to the grabbing entity.
 */
using System;
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
	[Serializable]
	public class GrabData : AssetObject
	{
		[Header("Grabber Properties")]
		public GrabJoint InPlaceGrabJoint = GrabJoint.GrabSlot;

		/// <summary>
		/// Used only when InPlaceGrabJoint is Custom.
		/// </summary>
		[DrawIf(nameof(InPlaceGrabJoint), (long)GrabJoint.Custom)]
		public HashString InPlaceGrabJointID;

		/// <summary>
		/// Used only when InPlaceGrabJoint is ManualPosition, together with InPlaceGrabRotation.
		/// </summary>
		[DrawIf(nameof(InPlaceGrabJoint), (long)GrabJoint.ManualPosition)]
		public FPVector3 InPlaceGrabPosition;

		[DrawIf(nameof(InPlaceGrabJoint), (long)GrabJoint.ManualPosition)]
		public FPVector3 InPlaceGrabRotation;

		public bool GrabberIsOwner;

		public GrabJoint CarryGrabJoint = GrabJoint.ItemSlot;

		public bool BlockGrabberFromBeingGrabbed = true;

		/// <summary>
		/// Read only when CarryGrabJoint is Custom; the two fields after it apply only when it is
		/// ManualPosition.
		/// </summary>
		[DrawIf(nameof(CarryGrabJoint), (long)GrabJoint.Custom)]
		public HashString CarryGrabJointID;

		[DrawIf(nameof(CarryGrabJoint), (long)GrabJoint.ManualPosition)]
		public FPVector3 CarryGrabPosition;

		[DrawIf(nameof(CarryGrabJoint), (long)GrabJoint.ManualPosition)]
		public FPVector3 CarryGrabRotation;

		[Header("Grabbed Properties")]
		public GrabDirection GrabDirection;

		public GrabMode GrabMode;

		[DrawIf(nameof(GrabMode), (long)GrabMode.Carriable)]
		public GrabbedAction GrabbedAction;

		public bool CanBeGrabbed;

		public bool GrabbableOnlyByOwner;

		[Header("Offsets")]
		public FPVector3 GrabPositionOffset;
		public FPVector3 GrabJointPositionOffset;
		public FPVector3 GrabJointRotationOffset;
		public bool UseGrabFixedRotation;

		[Header("Grab State Events")]
		public StateNotificationMode GrabReleaseNotificationMode;

		/// <summary>
		/// Shown only when the notification mode before it is anything but None, and the same
		/// pairing repeats for each mode and state below.
		/// </summary>
		[DrawIf(nameof(GrabReleaseNotificationMode), (long)StateNotificationMode.None, DrawIfCompareOperator.NotEqual)]
		public HashString GrabReleaseState;

		public StateNotificationMode GrabbedNotificationMode;
		[DrawIf(nameof(GrabbedNotificationMode), (long)StateNotificationMode.None, DrawIfCompareOperator.NotEqual)]
		public HashString GrabbedState;

		public StateNotificationMode GrabbedHurtNotificationMode;
		[DrawIf(nameof(GrabbedHurtNotificationMode), (long)StateNotificationMode.None, DrawIfCompareOperator.NotEqual)]
		public HashString GrabbedHurtState;

		[Header("Carriable Specific")]
		[DrawIf(nameof(GrabMode), (long)GrabMode.Carriable)]
		public StateNotificationMode DroppedNotificationMode;
		/// <summary>
		/// Carries two visibility conditions, one on DroppedNotificationMode and one on GrabMode,
		/// named by string rather than nameof, so renaming either field has to be mirrored here by
		/// hand; the same holds for the drop-on-hurt, thrown and used pairs.
		/// </summary>
		[DrawIf("DroppedNotificationMode", (long)StateNotificationMode.None, DrawIfCompareOperator.NotEqual)]
		[DrawIf("GrabMode", (long)GrabMode.Carriable)]
		public HashString DroppedState;

		[DrawIf(nameof(GrabMode), (long)GrabMode.Carriable)]
		public StateNotificationMode DroppedOnHurtNotificationMode;
		[DrawIf("DroppedOnHurtNotificationMode", (long)StateNotificationMode.None, DrawIfCompareOperator.NotEqual)]
		[DrawIf("GrabMode", (long)GrabMode.Carriable)]
		public HashString DroppedOnHurtState;

		[DrawIf(nameof(GrabMode), (long)GrabMode.Carriable)]
		public StateNotificationMode ThrownNotificationMode;
		[DrawIf("ThrownNotificationMode", (long)StateNotificationMode.None, DrawIfCompareOperator.NotEqual)]
		[DrawIf("GrabMode", (long)GrabMode.Carriable)]
		public HashString ThrownState;

		[DrawIf(nameof(GrabMode), (long)GrabMode.Carriable)]
		public StateNotificationMode UsedNotificationMode;
		[DrawIf("UsedNotificationMode", (long)StateNotificationMode.None, DrawIfCompareOperator.NotEqual)]
		[DrawIf("GrabMode", (long)GrabMode.Carriable)]
		public HashString UsedState;

		public int HitStopGrabProbability = 100;

		/// <summary>
		/// Per-grabber overrides read by GetGrabOffset; while empty, the shared offset fields are
		/// what it returns.
		/// </summary>
		public EntityGrabOffsetInfo[] EntitySpecificGrabOffsets = Array.Empty<EntityGrabOffsetInfo>();

		/// <summary>
		/// Fills all four outputs from the shared offset fields, then replaces all four together
		/// with the first EntitySpecificGrabOffsets entry whose GrabberID hash equals entityID.
		/// Later entries with the same hash are never reached. A matching entry cannot override one
		/// value and inherit the rest, so it must set every field it needs.
		/// </summary>
		public void GetGrabOffset(int entityID, out FPVector3 globalOffset, out FPVector3 localOffset, out FPVector3 rotationOffset, out bool useFixedRotation)
		{
			globalOffset = GrabPositionOffset;
			localOffset = GrabJointPositionOffset;
			rotationOffset = GrabJointRotationOffset;
			useFixedRotation = UseGrabFixedRotation;

			for (int i = 0; i < EntitySpecificGrabOffsets.Length; i++)
			{
				var grabOffsetInfo = EntitySpecificGrabOffsets[i];
				if (grabOffsetInfo.GrabberID.Hash == entityID)
				{
					globalOffset = grabOffsetInfo.GrabPositionOffset;
					localOffset = grabOffsetInfo.GrabJointPositionOffset;
					rotationOffset = grabOffsetInfo.GrabJointRotationOffset;
					useFixedRotation = grabOffsetInfo.UseGrabFixedRotation;
					return;
				}
			}
		}
	}
}
