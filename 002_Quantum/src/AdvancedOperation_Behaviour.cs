/*
 * Runs every configured AdvancedOperation against the target entity each time its state executes.
 * The operations run in array order. Entering, exiting and updating the state do nothing.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.GameEntityData;
using Physics2D = Quantum.Physics2D;

namespace Quantum
{
  [Serializable]
  public unsafe partial class AdvancedOperation_Behaviour : StateBehaviour
  {
		#region Public Properties
		/// <summary>
		/// The array starts with one slot. Operations run in index order, so reordering the array
		/// changes the order in which their effects are applied to the target.
		/// </summary>
		public AdvancedOperation[] Operations = new AdvancedOperation[1];
		#endregion

		#region Public Methods
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			for (int i = 0; i < Operations.Length; i++)
			{
				Operations[i].Execute(frame, targetEntityData);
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
