/*
 * Casts a line from the target entity on each update and executes a group depending on the result.
 * OnEnter turns on update logic, and OnExecute does nothing. The endpoints are configured offsets:
 * each can have its X mirrored by facing direction and can be shifted by the entity's position. In
 * the editor the line is also drawn. On a qualifying hit, the hit point goes into the output
 * variables, the group runs and the behaviour marks itself finished. With no hit at all, the group
 * runs only under OnCollisionNotDetected.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using Physics2D = Quantum.Physics2D;

namespace Quantum
{
	[Serializable]
	public unsafe partial class ExecuteGroupOnLinecastHit_Behaviour : StateBehaviourWithEndFrame
	{
		#region Enumerators
		public enum LinecastConditions
		{
			OnCollisionDetected,
			OnCollisionNotDetected,
		}
		#endregion

		#region Public Properties
		public ExecuteGroupEvent GroupToExecute;
		public LinecastConditions LinecastCondition;
		[Space(5)]
		public CollisionLayer[] LinecastLayers = new CollisionLayer[0];
		[Space(5)]
		public Boolean LinecastStartUsesFacingDirection;
		public Boolean LinecastStartRelativeToCharacter;
		public FPVector2 LinecastStart;
		[Space(5)]
		public Boolean LinecastEndUsesFacingDirection;
		public Boolean LinecastEndRelativeToCharacter;
		public FPVector2 LinecastEnd;
		
		[Header("Output Variables")] 
		[DrawWithLabel] public EntityVariable OutXPosition;
		[DrawWithLabel] public EntityVariable OutYPosition;
		
		[Space(5)]
		public ColorRGBA LinecastColor;
		#endregion
		
		#region Public Methods
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// All of this behaviour's work happens in OnUpdate, so update logic is switched on as
			// soon as the state is entered.
			HasUpdateLogic = true;
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{

		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, Int32 currentFrame)
		{
			// Get Layer Mask
			Int32 layerMask = PhysicsUtils.LayerMaskFromCollisionLayersGroup(LinecastLayers);
			
			// FP Vector Linecast
			FPVector2 linecastStart = new FPVector2(LinecastStart.X, LinecastStart.Y);
			FPVector2 linecastEnd = new FPVector2(LinecastEnd.X, LinecastEnd.Y);

			if (EntityUtils.TryGetTransform(frame, targetEntityData.Entity, out var tr) == false)
				return;
			
			// Both a transform and a physics body are required, otherwise this update ends early.
			if (EntityUtils.TryGetPhysicsBody(frame, targetEntityData.Entity, out var body) == false)
				return;
			
			// X is mirrored before the position is added. With facing -1, an offset of (2,1)
			// becomes (-2,1), and only then is it moved to the character.
			if (LinecastStartUsesFacingDirection == true)
				linecastStart.X *= targetEntityData.GameEntity->FacingDirection;
			if (LinecastEndUsesFacingDirection == true)
				linecastEnd.X *= targetEntityData.GameEntity->FacingDirection;
			if (LinecastStartRelativeToCharacter == true)
				linecastStart += tr->Position;
			if (LinecastEndRelativeToCharacter == true)
				linecastEnd += tr->Position;
			
			// Draw Debug Line
			if (frame.RuntimeConfig.IsEditor == true)
			{
				frame.Events.DrawDebugLine(linecastStart, linecastEnd, LinecastColor);
			}
			
			// Linecast
			LinecastHitInfo hitInfo = PhysicsSystem.ComplexLinecast(frame, targetEntityData.Entity, linecastStart, linecastEnd, linecastStart, layerMask, false, null, null);

			// Execute On Collision
			if (hitInfo.Hit != null)
			{
				Physics2D.Hit value = hitInfo.Hit.Value;
				// A hit counts only when the hit point lies on the side of its normal facing away
				// from the end point. For example, end (5,0), hit (3,0) and normal (-1,0) give
				// dot((-2,0),(-1,0)) = 2 > 0, so it counts.
				hitInfo.Intersects = FPVector2.Dot(value.Point - linecastEnd, value.Normal) > 0;
				if (hitInfo.Intersects && LinecastCondition == LinecastConditions.OnCollisionDetected)
				{
					// Set Vars
					OutXPosition.SetValue(frame, targetEntityData, value.Point.X);
					// The variables are written before the group runs, so the group's actions can
					// read the hit point.
					OutYPosition.SetValue(frame, targetEntityData, value.Point.Y);
					
					// Execute Group
					targetEntityData.StateMachine->ExecuteGroup(frame, targetEntityData, GroupToExecute.GroupName, GroupToExecute.ExecutionMode);
					MarkAsFinished(frame, targetEntityData);
				}
			}
			// Execute On  Collision Not Detected
			else if (LinecastCondition == LinecastConditions.OnCollisionNotDetected)
			{
				// Execute Group
				targetEntityData.StateMachine->ExecuteGroup(frame, targetEntityData, GroupToExecute.GroupName, GroupToExecute.ExecutionMode);
				MarkAsFinished(frame, targetEntityData);
			}
		}
		#endregion
	}
}
