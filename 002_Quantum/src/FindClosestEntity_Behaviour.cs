/*
 * Finds the nearest other entity within a radius and writes its index to an entity variable, or -1
 * if there is none. Every entity with GameEntity and Transform2D is scanned. The scan skips the
 * target itself, optionally its owner and original owner, and any of the four listed types whose
 * check flag is off. Types outside those four are never filtered out. Distance is measured between
 * transform positions and compared with a radius read from an entity variable.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using DrawIfAttribute = Quantum.Inspector.DrawIfAttribute;

namespace Quantum
{
	[Serializable]
	public unsafe partial class FindClosestEntity_Behaviour : StateBehaviour
	{
		#region Public Properties
		[DrawWithLabel] public EntityVariable OutEntityIndex;
		[DrawWithLabel] public EntityVariable Radius;

		public Boolean IgnoreOriginalOwner;
		public Boolean IgnoreOwner;
		
		public Boolean CheckForCharacters;
		public Boolean CheckForProjectiles;
		public Boolean CheckForItems;
		public Boolean CheckForHazards;
		#endregion

		#region Public Methods

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Get Data
			FP radius = Radius.GetValue(frame, targetEntityData);
			
			// Get the closest entity
			EntityRef closestEntityRef = EntityRef.None;
			// This is only compared after a first candidate has set it, so the initial 0 never
			// rejects anyone.
			FP closestEntityDistance = 0;
			
			var filter = frame.Filter<GameEntity, Transform2D>();
			while (filter.NextUnsafe(out EntityRef entity, out GameEntity* gameEntity, out Transform2D* transform))
			{
				if (entity == targetEntityData.Entity)
					continue;
				
				// Ignore Original Owner
				if (IgnoreOriginalOwner == true && entity == targetEntityData.GameEntity->OriginalOwner)
					continue;
				
				// Ignore Owner
				if (IgnoreOwner == true && entity == targetEntityData.GameEntity->Owner)
					continue;
				
				// Discard Entities by Type
				switch (gameEntity->EntityType)
				{
					case GameEntityType.Character:
						if (CheckForCharacters == false)
							continue;
						break;
					case GameEntityType.Projectile:
						if (CheckForProjectiles == false)
							continue;
						break;
					case GameEntityType.Item:
						if (CheckForItems == false)
							continue;
						break;
					case GameEntityType.Hazard:
						if (CheckForHazards == false)
							continue;
						break;
				}
				
				// Get Distance
				FP distance = FPVector2.Distance(targetEntityData.Transform->Position, transform->Position);
				
				// Discard By Radius
				if (distance > radius)
					continue;

				// Get Closest Entity
				if (closestEntityRef == EntityRef.None)
				{
					closestEntityRef = entity;
					closestEntityDistance = distance;
				}
				else if (distance < closestEntityDistance)
				{
					closestEntityRef = entity;
					closestEntityDistance = distance;
				}
			}
			
			// Save Index
			if (closestEntityRef != EntityRef.None)
			{
				// Only the index is stored, not the full entity reference.
				OutEntityIndex.SetValue(frame, targetEntityData, closestEntityRef.Index);
			}
			// Save Invalid Index
			else
			{
				// -1 marks that no entity qualified.
				OutEntityIndex.SetValue(frame, targetEntityData, -1);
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
