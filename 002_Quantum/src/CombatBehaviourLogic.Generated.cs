/*
 * When executed, checks the attack ID of the last hit the target received against the configured
 * hashes and runs the successful-hit group on the target for each match. The enter, exit and
 * update hooks do nothing.
 */
using Photon.Deterministic;

namespace Quantum
{
	using Photon.Deterministic;
	/// <summary>
	/// SimpleHurt Behaviour Object.
	/// </summary>
	[System.Serializable]
	public class SimpleHurt_Behaviour : Quantum.StateBehaviour
	{
		public HashString[] AttackDatasToReact = new HashString[0];
		public ExecuteGroupEvent GroupForSuccessfulHit;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			var hitData = targetEntityData.Combat->LastReceivedHit;
			// With an empty list nothing runs, and a hash listed twice runs the group twice for
			// one hit.
			for (var i = 0; i < AttackDatasToReact.Length; i++)
			{
				if (hitData.AttackDataID == AttackDatasToReact[i].Hash)
				{
					ExecuteGroup(frame, targetEntityData, GroupForSuccessfulHit);
				}
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}
}
