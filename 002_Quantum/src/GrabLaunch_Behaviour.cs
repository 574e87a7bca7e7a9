/*
 * Launches the held entity as an attack. It is moved to a launch position, the grab is released,
 * and a simple attack is run from the holder onto it. With the override on, the position is
 * VictimPositionOnLaunch converted from the holder's local space. Otherwise it is the held
 * entity's current position, or the holder's collision-box centre if the held entity has no
 * transform.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.GameEntityData;
using DrawIfAttribute = Quantum.Inspector.DrawIfAttribute;

namespace Quantum
{
  [Serializable]
  public unsafe partial class GrabLaunch_Behaviour : StateBehaviour
  {
	  #region Public Properties
	  public HashString AttackData;
	  public Boolean OverrideVictimPosition;
	  [DrawIf(nameof(OverrideVictimPosition), true, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)] 
	  public FPVector2 VictimPositionOnLaunch;
	  #endregion
	  
	  #region Public Methods
	  protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
	  {
			
	  }

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Has Something Selected
			if (targetEntityData.Grab->GrabbedEntity == EntityRef.None) 
				return;
			
			// Get Body Data
			FPVector2 originalPos = targetEntityData.PhysicsBody->ECB.GlobalCenter(targetEntityData.Transform);
			FPVector2 position = originalPos;
			
			// Get Victim Position
			if (OverrideVictimPosition == true)
				position = MathUtils.LocalToWorldPoint(frame, targetEntityData.Entity, targetEntityData.Transform, VictimPositionOnLaunch);
			else
			{
				// Attempt to Get Grabbed Entity Transform
				if (EntityUtils.TryGetTransform(frame, targetEntityData.Grab->GrabbedEntity, out Transform2D* grabbedTransform) == true)
				{
					position = grabbedTransform->Position;
				}
			}

			// This uses the same rule as dropping: true when the position is level with or above
			// the holder's centre, for example Y 4 against centre Y 4.
			Boolean drop = position.Y - originalPos.Y >= 0;
			PhysicsSystem.MoveEntity(frame, targetEntityData.Grab->GrabbedEntity, position, originalPos, drop);
			
			// Copied before the grab is stopped, so the attack still targets the released entity
			// whatever StopGrab does to the field.
			EntityRef grabbedEntity = targetEntityData.Grab->GrabbedEntity;
			
			// Discard Entity
			targetEntityData.Grab->StopGrab(frame);
			
			// Launch Attack
			CombatUtils.ExecuteSimpleAttack(frame, AttackData.Hash, targetEntityData.Entity, grabbedEntity);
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
