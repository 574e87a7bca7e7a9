/*
 * Destroys the target entity through EntityUtils.DestroyEntity when its state executes. The other
 * lifecycle hooks do nothing.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.GameEntityData;

namespace Quantum
{
	[Serializable]
	public unsafe partial class DestroyEntity_Behaviour : StateBehaviour
	{
		#region Public Methods
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{

		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// The entity destroyed is the target, not stateMachineOwner.
			EntityUtils.DestroyEntity(frame, targetEntityData.Entity);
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
