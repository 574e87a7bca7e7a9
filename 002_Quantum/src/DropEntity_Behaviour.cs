/*
 * Releases whatever the target entity holds after repositioning it. If OverrideStartPosition is
 * set, the held entity is first moved by StartPosition from its current position. If the held
 * entity also has a Grab component, three things follow: it is moved from the holder's
 * collision-box centre to its current position, its state machine is notified with the GrabData
 * dropped state, and the holder's grab is stopped. Without a Grab component the entity stays held.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using DrawIfAttribute = Quantum.Inspector.DrawIfAttribute;

namespace Quantum
{
  [Serializable]
  public unsafe partial class DropEntity_Behaviour : StateBehaviour
  {
	  #region Public Properties
	  public Boolean OverrideStartPosition;
	  /// <summary>
	  /// This is an offset added to the held entity's current position, not an absolute point.
	  /// </summary>
	  public FPVector2 StartPosition;
	  #endregion
	  
	  #region Public Methods
	  protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
	  {
		  
	  }

	  protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
	  {
		  // Has Something Selected
		  if (targetEntityData.Grab->GrabbedEntity != EntityRef.None)
		  {
			  // Attempt to Get Transforms
			  EntityUtils.TryGetTransform(frame, targetEntityData.Grab->GrabbedEntity, out Transform2D* grabbedTransform);
			  
			  // Set Start Position
			  if (OverrideStartPosition == true)
				  PhysicsSystem.MoveEntity(frame, targetEntityData.Grab->GrabbedEntity, 
					  grabbedTransform->Position + StartPosition, grabbedTransform->Position, true);

			  // Get Grab Data
			  if (EntityUtils.TryGetGrab(frame, targetEntityData.Grab->GrabbedEntity, out Grab* grabbedGrab) == true)
			  {
				  // Get Body Data
				  FPVector2 originalPos = targetEntityData.PhysicsBody->ECB.GlobalCenter(targetEntityData.Transform);
				  FPVector2 position = originalPos;
				  // The value from originalPos is replaced at once, so the move ends at the held
				  // entity's current position, with the holder's centre as the origin.
				  position = grabbedTransform->Position;
				  
				  // True when the held entity is level with or above the holder's centre. For
				  // example, a held Y of 3 against a centre Y of 2 gives 1 ≥ 0, so true.
				  Boolean drop = position.Y - originalPos.Y >= 0;
				  PhysicsSystem.MoveEntity(frame, targetEntityData.Grab->GrabbedEntity, position, originalPos, drop);

				  if (frame.TryFindAsset(grabbedGrab->GrabData, out GrabData grabData))
				  {
					  if (EntityUtils.TryGetStateMachine(frame, targetEntityData.Grab->GrabbedEntity, out StateMachine* grabbedStateMachine))
					  {
						  // This notification only happens when the held entity has both a
						  // GrabData asset and a state machine. The grab below is stopped either
						  // way.
						  grabbedStateMachine->NotifyStateEvent(frame, grabData.DroppedNotificationMode, grabData.DroppedState.Hash, 
							  out _, out _);
					  }
				  }

				  // Drop Entity
				  targetEntityData.Grab->StopGrab(frame);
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
