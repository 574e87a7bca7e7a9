/*
 * Runs a state's behaviours for one entity through enter, per-frame update and exit. Init builds
 * caches on the shared asset once: ungrouped behaviours, behaviours sorted into the inherited
 * groups, and a guid lookup. Per-entity progress lives in the entity's StateMachine collections in
 * the frame, including scheduled behaviours, extra groups joined to the update, and the executed
 * and finished sets. Groups run when their event fires, when asked for by hash, or later through
 * the schedule. Most loops stop once the state machine no longer reports this state active, since
 * a behaviour may have left it. Init must run before Enter, Update or Exit, which read Behaviours
 * and GroupsDict directly.
 */
using System;
using System.Collections.Generic;
using Quantum.Collections;
using Quantum.Inspector;

namespace Quantum
{
	[Serializable]
	public class State : AssetObject
    {
		[ReadOnly]
		public HashString Name;

		public HashString[] AdditionalExecutedMoves = new HashString[0];

		public HashString MoveName;

		/// <summary>
		/// With an empty cache, Init builds no groups and an empty Behaviours array.
		/// </summary>
		[HideInInspector]
		public StateLogicChacheData LogicCacheData = StateLogicChacheData.Default();

		/// <summary>
		/// Holds only behaviours whose group name hash is 0; grouped ones live in GroupsDict.
		/// </summary>
		public StateBehaviour[] Behaviours { get; set; }
		public Dictionary<AssetGuid, StateBehaviour> BehavioursDict { get; set; }
		public Dictionary<int, List<StateBehaviour>> GroupsDict { get; set; }
		/// <summary>
		/// Maps a group name hash to its position in LogicCacheData.StateInheritedGroups, used to
		/// reach that group's conditions.
		/// </summary>
		public Dictionary<int, int> GroupIndexes { get; set; }

		public bool Initialized { get; set; }

		/// <summary>
		/// The Initialized flag makes later calls no-ops, so every entity using this asset shares
		/// these caches. A duplicate group name, or a behaviour listed twice, makes Dictionary.Add
		/// throw.
		/// </summary>
		public void Init(Frame frame)
		{
			if (Initialized) return;

			GroupsDict = new Dictionary<int, List<StateBehaviour>>();
			GroupIndexes = new Dictionary<int, int>();

			for (int i = 0; i < LogicCacheData.StateInheritedGroups.Length; i++)
			{
				var groupName = LogicCacheData.StateInheritedGroups[i].Name.Hash;
				GroupsDict.Add(groupName, new List<StateBehaviour>());
				GroupIndexes.Add(groupName, i);
			}

			var updateBehaviours = new List<StateBehaviour>();

			BehavioursDict = new Dictionary<AssetGuid, StateBehaviour>();

			for (int i = 0; i < LogicCacheData.DefaultBehaviours.Length; i++)
			{
				// References that cannot be resolved are skipped silently.
				if (frame.TryFindAsset(LogicCacheData.DefaultBehaviours[i], out StateBehaviour behaviour))
				{
					if (behaviour.GroupName.Hash == 0)
					{
						updateBehaviours.Add(behaviour);
						BehavioursDict.Add(behaviour.Guid, behaviour);
					}
					else if(GroupsDict.TryGetValue(behaviour.GroupName.Hash, out List<StateBehaviour> groupList))
					{
						groupList.Add(behaviour);
						BehavioursDict.Add(behaviour.Guid, behaviour);
					}
					else
					{
						// A behaviour naming an unknown group is logged and left out of every
						// cache, including BehavioursDict, so a scheduled entry for it can never
						// run.
						Log.Error($"ERROR: There is an undefined group named \"{behaviour.GroupName}\" in the \"{Name}\" state");
					}
				}
			}

			Behaviours = updateBehaviours.ToArray();
			Initialized = true;
		}

		/// <summary>
		/// Clears the entity's executed, finished, scheduled and extra-group collections before any
		/// enter logic, so nothing carries over from the previous state; a collection that cannot
		/// be resolved is left untouched.
		/// </summary>
		public unsafe void Enter(Frame frame, CachedEntityData entityData)
		{
			if (frame.TryResolveHashSet(entityData.StateMachine->ExecutedBehaviours, out QHashSet<AssetGuid> executedList))
			{
				executedList.Clear();
			}

			if (frame.TryResolveHashSet(entityData.StateMachine->FinishedBehaviours, out QHashSet<AssetGuid> finishedList))
			{
				finishedList.Clear();
			}

			if (frame.TryResolveList(entityData.StateMachine->ScheduledBehaviours, out QList<ScheduledBehaviour> scheduledList))
			{
				scheduledList.Clear();
			}

			if (frame.TryResolveList(entityData.StateMachine->UpdateExtraGroups, out QList<int> activeGroups))
			{
				activeGroups.Clear();
			}

			ExecuteBehavioursEnter(frame, entityData);
		}

		public void Update(Frame frame, CachedEntityData entityData, int stateFrame)
		{
			ExecuteBehavioursUpdate(frame, entityData, stateFrame);
			// Scheduled behaviours run after the regular pass, so one that becomes due this frame
			// runs after the ungrouped and extra-group Update calls.
			ExecuteScheduledBehaviours(frame, entityData, stateFrame);
		}

		public void Exit(Frame frame, CachedEntityData entityData)
		{
			ExecuteBehavioursExit(frame, entityData);
		}

		/// <summary>
		/// Does nothing before Init. If the group is an inherited group with conditions, those are
		/// evaluated first, and a false result skips the group entirely whatever the mode.
		/// </summary>
		public unsafe void ExecuteStateGroup(Frame frame, CachedEntityData entityData, HashString groupName, StateGroupExecutionMode executionMode = StateGroupExecutionMode.AllAtOnce)
		{
			if (!Initialized) return;

			if (GroupIndexes.TryGetValue(groupName.Hash, out int inheritedGroupIndex))
			{
				var inheritedGroup = LogicCacheData.StateInheritedGroups[inheritedGroupIndex];
				if (inheritedGroup.HasConditions)
				{
					if(!AdvancedCondition.EvaluateMultiple(frame, entityData, inheritedGroup.LogicalOperator, inheritedGroup.Conditions))
					{
						return;
					}
				}
			}

			if (GroupsDict.TryGetValue(groupName.Hash, out List<StateBehaviour> groupList))
			{
				switch (executionMode)
				{
					case StateGroupExecutionMode.AllAtOnce:
						{
							for (int i = 0; i < groupList.Count; i++)
							{
								if (!entityData.StateMachine->IsStateActive(Name.Hash))
								{
									// Current state is finished so there is no point in executing the next behaviours
									return;
								}

								var behaviour = groupList[i];
								behaviour.Execute(frame, entityData);
							}
						}
						break;
					// Enters the group's behaviours now and records its hash in UpdateExtraGroups,
					// so later Update and Exit passes include it until the next Enter clears the
					// list. A group already recorded is ignored. If the state stops being active
					// partway through, the hash is not recorded.
					case StateGroupExecutionMode.IncludeInUpdate:
						{
							if (frame.TryResolveList(entityData.StateMachine->UpdateExtraGroups, out QList<int> otherGroupsList))
							{
								// If it is being used in other groups
								if (otherGroupsList.IndexOf(groupName.Hash) != -1)
								{
									// Don't add it twice to the process list 
									return;
								}

								if (GroupsDict.TryGetValue(groupName.Hash, out List<StateBehaviour> groupListForOtherGroup))
								{
									for (int i = 0; i < groupListForOtherGroup.Count; i++)
									{
										if (!entityData.StateMachine->IsStateActive(Name.Hash))
										{
											// Current state is finished so there is no point in executing the next behaviours
											return;
										}

										var behaviour = groupListForOtherGroup[i];
										behaviour.Enter(frame, entityData);
									}

									otherGroupsList.Add(groupName.Hash);
								}
							}
						}
						break;
					case StateGroupExecutionMode.Scheduled:
						{
							if (frame.TryResolveList(entityData.StateMachine->ScheduledBehaviours, out QList<ScheduledBehaviour> scheduledList))
							{
								var stateFrame = entityData.StateMachine->GetStateFrame();

								for (int i = 0; i < groupList.Count; i++)
								{
									if (!entityData.StateMachine->IsStateActive(Name.Hash))
									{
										// Current state is finished so there is no point in executing the next behaviours
										return;
									}

									var behaviour = groupList[i];

									// A StartFrame of 0 executes at once. Any other value queues
									// the behaviour at the current state frame plus StartFrame, so
									// state frame 4 with StartFrame 6 falls due on frame 10.
									if (behaviour.StartFrame == 0)
									{
										behaviour.Execute(frame, entityData);
									}
									else
									{
										scheduledList.Add(new ScheduledBehaviour
										{
											Frame = stateFrame + behaviour.StartFrame,
											Behaviour = behaviour.Guid,
										});
									}
								}
							}
						}
						break;
					case StateGroupExecutionMode.None:
						Log.Warn("No StateGroupExecutionMode was provided!");
						break;
				}
			}
			else // This should not happen... It means the state or a parent has an invalid group name in one behaviour.
			{
				Log.Error("The group '" + groupName.Value + "' has not been initialized for the state " + Name.Value);
			}
		}

		/// <summary>
		/// Runs every inherited group whose EventToReact matches, in list order and always as
		/// AllAtOnce, so each still goes through the conditions check in ExecuteStateGroup.
		/// </summary>
		public void ExecuteEventGroup(Frame frame, CachedEntityData entityData, StateGroupEvent groupEvent)
		{
			for (int i = 0; i < LogicCacheData.StateInheritedGroups.Length; i++)
			{
				StateGroup stateGroup = LogicCacheData.StateInheritedGroups[i];

				if (stateGroup.EventToReact == groupEvent)
				{
					ExecuteStateGroup(frame, entityData, stateGroup.Name, StateGroupExecutionMode.AllAtOnce);
				}
			}
		}

		/// <summary>
		/// Runs OnEnterState groups first, then Enter on the ungrouped behaviours, then Enter on
		/// groups listed in UpdateExtraGroups. Enter has just cleared that list, so only groups
		/// added during this pass are listed there.
		/// </summary>
		private unsafe void ExecuteBehavioursEnter(Frame frame, CachedEntityData entityData)
		{
			ExecuteEventGroup(frame, entityData, StateGroupEvent.OnEnterState);

			for (int i = 0; i < Behaviours.Length; i++)
			{
				if (!entityData.StateMachine->IsStateActive(Name.Hash))
				{
					// Current state is finished so there is no point in executing the next behaviours
					return;
				}

				var updateBehaviour = Behaviours[i];
				updateBehaviour.Enter(frame, entityData);
			}

			if (frame.TryResolveList(entityData.StateMachine->UpdateExtraGroups, out QList<int> otherGroupsList))
			{
				for (int i = 0; i < otherGroupsList.Count; i++)
				{
					if (GroupsDict.TryGetValue(otherGroupsList[i], out List<StateBehaviour> groupListForOtherGroup))
					{
						for (int j = 0; j < groupListForOtherGroup.Count; j++)
						{
							if (!entityData.StateMachine->IsStateActive(Name.Hash))
							{
								// Current state is finished so there is no point in executing the next behaviours
								return;
							}

							var behaviour = groupListForOtherGroup[j];
							behaviour.Enter(frame, entityData);
						}
					}
				}
			}
		}

		private unsafe void ExecuteBehavioursUpdate(Frame frame, CachedEntityData entityData, int currentFrame)
		{
			ExecuteEventGroup(frame, entityData, StateGroupEvent.OnUpdateState);

			for (int i = 0; i < Behaviours.Length; i++)
			{
				if (!entityData.StateMachine->IsStateActive(Name.Hash))
				{
					// Current state is finished so there is no point in executing the next behaviours
					return;
				}

				var updateBehaviour = Behaviours[i];
				updateBehaviour.Update(frame, entityData, currentFrame);
			}

			if (frame.TryResolveList(entityData.StateMachine->UpdateExtraGroups, out QList<int> otherGroupsList))
			{
				for (int i = 0; i < otherGroupsList.Count; i++)
				{
					if (GroupsDict.TryGetValue(otherGroupsList[i], out List<StateBehaviour> groupListForOtherGroup))
					{
						for (int j = 0; j < groupListForOtherGroup.Count; j++)
						{
							if (!entityData.StateMachine->IsStateActive(Name.Hash))
							{
								// Current state is finished so there is no point in executing the next behaviours
								return;
							}

							var behaviour = groupListForOtherGroup[j];
							behaviour.Update(frame, entityData, currentFrame);
						}
					}
				}
			}
		}

		private unsafe void ExecuteScheduledBehaviours(Frame frame, CachedEntityData entityData, int currentFrame)
		{
			if (frame.TryResolveList(entityData.StateMachine->ScheduledBehaviours, out QList<ScheduledBehaviour> scheduledBehaviours))
			{
				// Due entries are gathered and removed after the loop so the list is not changed
				// while it is being indexed.
				List<ScheduledBehaviour> toRemove = new List<ScheduledBehaviour>();

				for (int i = 0; i < scheduledBehaviours.Count; i++)
				{
					if (!entityData.StateMachine->IsStateActive(Name.Hash))
					{
						// Current state is finished so there is no point in executing the next scheduled behaviours
						return;
					}

					var scheduled = scheduledBehaviours[i];

					// Uses >= so an entry whose frame has already passed still runs on the next
					// update. An entry whose guid is missing from BehavioursDict is removed
					// without running.
					if (currentFrame >= scheduled.Frame)
					{
						if (BehavioursDict.TryGetValue(scheduled.Behaviour, out StateBehaviour behaviour))
						{
							behaviour.Execute(frame, entityData);
						}

						toRemove.Add(scheduled);
					}
				}

				for (int i = 0; i < toRemove.Count; i++)
				{
					var removeElement = toRemove[i];
					// Removes the first equal entry, so two identical entries are each removed by
					// their own toRemove item.
					var indexOf = scheduledBehaviours.IndexOf(removeElement);

					if (indexOf != -1)
					{
						scheduledBehaviours.RemoveAt(indexOf);
					}
				}
			}
		}

		/// <summary>
		/// Unlike the other passes, exit checks no active-state flag, so every behaviour gets its
		/// Exit call: event groups first, then ungrouped behaviours, then extra groups.
		/// </summary>
		private unsafe void ExecuteBehavioursExit(Frame frame, CachedEntityData entityData)
		{
			ExecuteEventGroup(frame, entityData, StateGroupEvent.OnExitState);

			for (int i = 0; i < Behaviours.Length; i++)
			{
				var updateBehaviour = Behaviours[i];
				updateBehaviour.Exit(frame, entityData);
			}

			if (frame.TryResolveList(entityData.StateMachine->UpdateExtraGroups, out QList<int> otherGroupsList))
			{
				for (int i = 0; i < otherGroupsList.Count; i++)
				{
					if (GroupsDict.TryGetValue(otherGroupsList[i], out List<StateBehaviour> groupListForOtherGroup))
					{
						for (int j = 0; j < groupListForOtherGroup.Count; j++)
						{
							var behaviour = groupListForOtherGroup[j];
							behaviour.Exit(frame, entityData);
						}
					}
				}
			}
		}
	}
}
