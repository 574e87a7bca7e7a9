/*
 * Collects a state machine's states and variables, merging them along a chain of parent assets.
 * States are cached on the asset by name hash on first use, and a child's state replaces an
 * inherited one of the same name. TryGetState builds that cache when it is missing.
 */
using System;
using System.Collections.Generic;
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
	[Serializable]
	public class StateMachineData : AssetObject
	{
		public StateMachineDataVariable[] Variables = new StateMachineDataVariable[0];
		public AssetRefState[] States = new AssetRefState[0];

		public Dictionary<int, State> StateHashDict { get; set; }

		public bool Initialized { get; set; }

		public void Init(Frame frame, bool force = false)
		{
			CacheStates(frame, force);
		}

		private void CacheStates(Frame frame, bool force = false)
		{
			// Initialized is set before the states are gathered. Passing force rebuilds the
			// dictionary even when a cache exists.
			if (Initialized && !force) return;

			Initialized = true;

			var statesDict = new Dictionary<int, State>();

			RetrieveStates(frame, ref statesDict);
			StateHashDict = statesDict;
		}

		public AssetRefStateMachineData ParentStateMachine;
		public HashString InitialState;
		public HashString OnUpdateState;

		[Space(5)]
		public StateNotificationMode OnDestroyNotificationMode;
		[DrawIf(nameof(OnDestroyNotificationMode), (long)StateNotificationMode.None, DrawIfCompareOperator.NotEqual)]
		public HashString OnDestroyState;

		/// <summary>
		/// Reaches the root parent first, so the list runs from the root's variables down to this
		/// asset's. Same-named variables are appended, not merged.
		/// </summary>
		public void RetrieveVariables(Frame frame, ref List<StateMachineDataVariable> variablesList)
		{
			if (frame.TryFindAsset(ParentStateMachine, out StateMachineData parentData))
			{
				parentData.RetrieveVariables(frame, ref variablesList);
			}

			for (int i = 0; i < Variables.Length; i++)
			{
				variablesList.Add(Variables[i]);
			}
		}

		/// <summary>
		/// Recurses into the parent before adding its own states, so a descendant's state
		/// overwrites an ancestor's entry with the same name hash. A parent reference that cannot
		/// be resolved ends the chain. Each state found is initialized on the way.
		/// </summary>
		public void RetrieveStates(Frame frame, ref Dictionary<int, State> statesDict)
		{
			if (frame.TryFindAsset(ParentStateMachine, out StateMachineData parentData))
			{
				parentData.RetrieveStates(frame, ref statesDict);
			}

			for (int i = 0; i < States.Length; i++)
			{
				var stateRef = States[i];
				if (frame.TryFindAsset(stateRef, out State state))
				{
					state.Init(frame);
					if (statesDict.TryGetValue(state.Name.Hash, out State inheritedState))
					{
						// If the state is overridden by this current state machine
						statesDict[state.Name.Hash] = state; // Use the new state reference
					}
					else
					{
						statesDict.Add(state.Name.Hash, state);
					}
				}
			}
		}

		public bool TryGetState(Frame frame, int stateHash, out State state)
		{
			if (!Initialized || StateHashDict == null)
			{
				CacheStates(frame, true);
			}

			// A null entry counts as not found.
			if (StateHashDict.TryGetValue(stateHash, out State foundState) && foundState != null)
			{
				state = foundState;
				return true;
			}

			state = null;
			return false;
		}
	}
}
