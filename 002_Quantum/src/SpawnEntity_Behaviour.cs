/*
 * Spawns an entity from a GameEntityData asset, with the target's GameEntity as the spawner. If
 * the asset cannot be found, nothing is spawned. Costume index and position are read from entity
 * variables each time the state executes, so they can change between runs.
 * SpawnedEntityIndexOutput is passed along to SpawnUtils.SpawnEntity as an output.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using DrawIfAttribute = Quantum.Inspector.DrawIfAttribute;
using Physics2D = Quantum.Physics2D;

namespace Quantum
{
  [Serializable]
  public unsafe partial class SpawnEntity_Behaviour : StateBehaviour
  {
		#region Public Properties
		public AssetRefGameEntityData GameEntity;
		[Space(5)]
		[DrawWithLabel] public EntityVariable CostumeIndex;
		[DrawWithLabel] public EntityVariable XPosition;
		[DrawWithLabel] public EntityVariable YPosition;
		public Boolean PositionRelativeToSpawner;
		/// <summary>
		/// This is the only variable given a fresh instance at declaration.
		/// </summary>
		[DrawWithLabel] public EntityVariable SpawnedEntityIndexOutput = new EntityVariable();
		#endregion

		#region Public Methods
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// This asset lookup is the only check made before spawning.
			if (frame.TryFindAsset(GameEntity, out GameEntityData entityData) == false)
				return;
			
			// Spawn
			SpawnUtils.SpawnEntity(frame, entityData, targetEntityData.GameEntity, 
				new FPVector2(XPosition.GetValue(frame, targetEntityData), YPosition.GetValue(frame, targetEntityData)),
				PositionRelativeToSpawner, (Int32)CostumeIndex.GetValue(frame, targetEntityData), SpawnedEntityIndexOutput);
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
