/*
 * Lets the target entity either use what it holds or pick up the nearest grabbable entity. When
 * something is held, the held entity's Grab component and the holder's GrabData asset must both
 * resolve. Facing may then be flipped, the held entity's strong flags are overwritten, and the
 * state machine moves to the throw, swing or shoot state matching its GrabbedAction. When nothing
 * is held and CheckForGrab is set, every entity with Transform2D, Grab and Trigger is scanned. The
 * nearest one the holder may grab, and whose trigger contains the holder, is grabbed, optionally
 * followed by a change to PickupState.
 */
using System;
using Physics2D = Quantum.Physics2D;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using DrawIfAttribute = Quantum.Inspector.DrawIfAttribute;

namespace Quantum
{
  [Serializable]
  public unsafe partial class CheckGrabbableEntities_Behaviour : StateBehaviour
  {
		#region Public Properties
		[Header("Pickup")]
		public Boolean CheckForGrab;
		/// <summary>
		/// Defaults to true, so a successful pickup also switches the state machine to PickupState.
		/// </summary>
		public Boolean ChangeState = true;
		[DrawIf(nameof(CheckForGrab), true, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)] public ChangeStateEvent PickupState;
		
		[Header("Use")]
		public Boolean InvertFacingDirection;
		
		public Boolean ForceStrongThrow;
		public Boolean ForceStrongUse;
		public ChangeStateEvent ThrowState;
		public ChangeStateEvent SwingState;
		public ChangeStateEvent ShootState;
		#endregion

		#region Public Methods
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{

		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Grabbing Something. Use It
			if (targetEntityData.Grab->GrabbedEntity != EntityRef.None)
			{
				// Attempt to Get Grabbed Entity Components
				// Stop If Some Required It Doesn't Exist
				if (EntityUtils.TryGetGrab(frame, targetEntityData.Grab->GrabbedEntity, out Grab* grab) == false)
					return;
				
				// Nothing happens unless the holder's own GrabData asset resolves.
				if (frame.TryFindAsset(targetEntityData.Grab->GrabData, out GrabData grabData) == false)
					return;
				
				// Invert Facing Direction
				if (InvertFacingDirection == true)
					targetEntityData.GameEntity->InvertFacingDirection(frame, targetEntityData.GameEntity);
				
				// These are written unconditionally, so a false setting clears any strong flag the
				// held entity already had.
				grab->StrongThrow = ForceStrongThrow;
				grab->StrongUse = ForceStrongUse;
				
				switch (grab->GrabbedAction)
				{
					case GrabbedAction.Throw:
						// Change State
						targetEntityData.StateMachine->ChangeState(frame, ThrowState.StateName.Hash);
						break;
					case GrabbedAction.Swing:
						// Change State
						targetEntityData.StateMachine->ChangeState(frame, SwingState.StateName.Hash);
						break;
					case GrabbedAction.Shoot:
						// Change State
						targetEntityData.StateMachine->ChangeState(frame, ShootState.StateName.Hash);
						break;
					// Any other GrabbedAction leaves the state unchanged.
					default:
						return;
				}
			}
			// Pickup Entity
			else
			{
				// Can Pick Up
				if (CheckForGrab == true)
				{
					// Check Entities within Trigger
					Grab* closerEntity = null;
					// The starting value is the maximum, so the first qualifying candidate always
					// becomes the nearest.
					FP closerEntityDistance = FP.MaxValue;
					var filter = frame.Filter<Transform2D, Grab, Trigger>();
					while (filter.NextUnsafe(out EntityRef entity, out Transform2D* entityTransform, out Grab* entityGrab, out Trigger* grabTrigger))
					{
						CombatEntity combatEntity = CombatEntity.Create(frame, entity);
						
						// Can Grab and is Within Trigger
						if (targetEntityData.Grab->CanGrabEntity(frame, combatEntity) == true)
						{
							// Check Entity is Within Trigger
							if (frame.TryResolveList(grabTrigger->BodiesInTrigger, out var entitiesInTrigger) == true)
							{
								Boolean targetEntityIsInTrigger = false;
								for (Int32 i = 0; i < entitiesInTrigger.Count; i++)
								{
									// Entities are matched by index only.
									if (entitiesInTrigger[i].Index == targetEntityData.Entity.Index)
									{
										targetEntityIsInTrigger = true;
										break;
									}
								}

								// If the trigger's body list cannot be resolved, this check is
								// skipped entirely and the entity still competes on distance.
								if (targetEntityIsInTrigger == false)
									continue;
							}

							// Is Closer
							FP distance = FPVector2.DistanceSquared(targetEntityData.Transform->Position, entityTransform->Position);
							// Squared distances keep the same ordering as true distances. Because
							// the comparison is strict, a tie keeps the entity that came earlier
							// in filter order.
							if (distance < closerEntityDistance)
							{
								closerEntityDistance = distance;
								closerEntity = entityGrab;
							}
						}
					}
				
					// Entity Found, Try Pickup
					if (closerEntity != null)
					{
						// Pickup Entity
						CombatSettingsData combatAssetSettings = frame.SimulationConfig.GetCombatSettingsData(frame);
						targetEntityData.Grab->StartGrab(frame, combatAssetSettings, closerEntity);

						// Change State To Pickup
						if (ChangeState == true)
						{
							// This is the only case where PickupState is used, and the inspector
							// shows it only when CheckForGrab is on.
							targetEntityData.StateMachine->ChangeState(frame, PickupState.StateName.Hash);
						}
					}
				}
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{

		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
		{

		}
		#endregion
	}
}
