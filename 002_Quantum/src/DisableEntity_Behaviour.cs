/*
 * Disables the target entity's GameEntity component when its state executes. If the entity has no
 * such component, nothing happens. The other hooks are empty.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.GameEntityData;

namespace Quantum
{
  [Serializable]
  public unsafe partial class DisableEntity_Behaviour : StateBehaviour
  {
		#region Public Methods
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// The component is fetched from the entity here instead of through the cached
			// GameEntity pointer, so an entity without one is skipped rather than dereferenced.
			if (EntityUtils.TryGetGameEntity(frame, targetEntityData.Entity, out var gameEntity) == true)
				gameEntity->Disable(frame);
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
