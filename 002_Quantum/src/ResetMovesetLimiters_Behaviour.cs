/*
 * Resets the target entity's moveset limiter with the configured context when its state executes.
 * If the entity has no limiter component, nothing happens. The other hooks are empty.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.GameEntityData;

namespace Quantum
{
  [Serializable]
  public unsafe partial class ResetMovesetLimiters_Behaviour : StateBehaviour
  {
		#region Public Properties
		/// <summary>
		/// Passed unchanged to the limiter's Reset, which decides what the context covers.
		/// </summary>
		public MovesetLimiterResetContext ResetContext;
		#endregion
		
		#region Public Methods
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (EntityUtils.TryGetMovesetLimiter(frame, targetEntityData.Entity, out var movesetLimiter) == false)
				return;
			
			movesetLimiter->Reset(frame, ResetContext);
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
