/*
 * Base class for actions attached to a state. The owner calls Enter, Execute, Update and Exit, and
 * each runs the abstract hooks only if the behaviour is enabled and a target entity resolves.
 * Whether this behaviour has executed or finished is tracked per entity by its Guid. The Guid is
 * stored either in hash sets cached on CachedEntityData or in the state machine's frame hash sets.
 * Those flags keep OnExecute from running twice and make OnExit and OnUpdate stop once the
 * behaviour is marked finished.
 */
namespace Quantum
{
	using System;
	using Quantum.Collections;
	using Quantum.Inspector;

	[Serializable]
	public abstract class StateBehaviour : AssetObject
	{
		/// <summary>
		/// When false, every public entry point returns at once.
		/// </summary>
		public bool Enabled = true;

		/// <summary>
		/// When false, EvaluateCondition always passes, and LogicalOperator and Conditions are
		/// ignored.
		/// </summary>
		public bool HasConditions = false;
		[DrawIf(nameof(HasConditions), 1, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		public AdvancedConditionLogicalOperator LogicalOperator;
		[DrawIf(nameof(HasConditions), 1, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		public AdvancedCondition[] Conditions = new AdvancedCondition[0];

		[HideInInspector]
		public HashString GroupName;

		[Space(10)]
		public BehaviourTargetEntity TargetEntity;
		[DrawIf(nameof(TargetEntity), 1, DrawIfCompareOperator.Equal, DrawIfHideType.Hide)]
		public HashString TargetIndexParameterID;

		/// <summary>
		/// A value of 0 makes Enter run OnExecute at once. Any other value defers it to the first
		/// Update whose currentFrame is at least this value.
		/// </summary>
		[Space(10)]
		public int StartFrame;

		// should be true in case of StateBehaviours with an OnUpdate-method
		protected bool HasUpdateLogic = false;
		
		#region adstract-methods

		protected abstract void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData);
		protected abstract void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData);
		protected abstract void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame);
		protected abstract void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData);

		#endregion

		#region virtual-methods

		/// <summary>
		/// A negative result means no end frame, so Update never finishes the behaviour or calls
		/// OnExit. Only Exit can do that.
		/// </summary>
		public virtual int GetEndFrame()
		{
			return -1;
		}

		#endregion

		#region public-methods

		/// <summary>
		/// Checks conditions before the target. OnEnter runs on every call that passes both checks,
		/// even if the behaviour was already executed.
		/// </summary>
		public void Enter(Frame frame, CachedEntityData entityData) {

			if (!this.Enabled || !EvaluateCondition(frame, entityData)) {
				return;
			}
					
			if (EntityUtils.TryGetTargetEntity(frame, entityData, this.TargetEntity, this.TargetIndexParameterID, out CachedEntityData targetEntityData)) {
	
				OnEnter(frame, entityData, targetEntityData);

				// directly call OnExecute when behaviour has no StartFrame
				// OnUpdate will never be called on these StateBehaviours, so no further logic needs to be implemented
				if (this.StartFrame == 0) {
					MarkAsExecuted(frame, entityData);
					OnExecute(frame, entityData, targetEntityData);
				}
			}
		}

		/// <summary>
		/// Does not check the executed flag, so each call that passes runs OnExecute again.
		/// </summary>
		public void Execute(Frame frame, CachedEntityData stateMachineOwner)
		{
			if (!this.Enabled || !EvaluateCondition(frame, stateMachineOwner))
			{
				return;
			}
			
			if (EntityUtils.TryGetTargetEntity(frame, stateMachineOwner, this.TargetEntity, this.TargetIndexParameterID, out CachedEntityData targetEntityData))
			{
				MarkAsExecuted(frame, stateMachineOwner);
				this.OnExecute(frame, stateMachineOwner, targetEntityData);
			}
		}

		/// <summary>
		/// The behaviour is marked executed before the target and conditions are checked. If the
		/// target is missing or the condition fails on that first frame, OnExecute is skipped and
		/// never retried. Example: with EndFrame 30, OnUpdate also runs at frame 31, after which
		/// OnExit runs.
		/// </summary>
		public void Update(Frame frame, CachedEntityData entityData, int currentFrame) {
			
			if (!this.Enabled) {
				return;
			}

			// check whether current frame has reached state-start frame
			if (currentFrame >= this.StartFrame) {

				// check if state has not yet been executed
				bool isFirstUpdate = false;
				if (!HasBeenExecuted(frame, entityData)) {
					MarkAsExecuted(frame, entityData);
					isFirstUpdate = true;
				}

				if (EntityUtils.TryGetTargetEntity(frame, entityData, this.TargetEntity, this.TargetIndexParameterID, out CachedEntityData targetEntityData)) {

					if (isFirstUpdate && EvaluateCondition(frame, entityData)) {
						OnExecute(frame, entityData, targetEntityData);
					}

					// HasUpdateLogic gates both OnUpdate and the end-frame exit. Without it,
					// Update never calls OnExit.
					if (this.HasUpdateLogic && !IsFinished(frame, entityData)) {

						if (EvaluateCondition(frame, entityData)) {
							OnUpdate(frame, entityData, targetEntityData, currentFrame);
						}

						// The condition is not checked here, so OnExit runs on reaching the end
						// frame even when OnUpdate was skipped.
						if (HasReachedEndFrame(currentFrame)) {
							MarkAsFinished(frame, entityData);
							OnExit(frame, entityData, targetEntityData);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs only between execution and finish. Marking the behaviour finished stops a later
		/// Update from calling OnExit again.
		/// </summary>
		public void Exit(Frame frame, CachedEntityData entityData) {
			
			if (!this.Enabled) {
				return;
			}

			// can not exit state that hasn't been executed or already exectued
			if (!HasBeenExecuted(frame, entityData) || IsFinished(frame, entityData)) {
				return;
			}

			if (EntityUtils.TryGetTargetEntity(frame, entityData, this.TargetEntity, this.TargetIndexParameterID, out CachedEntityData targetEntityData)) {
				MarkAsFinished(frame, entityData);
				OnExit(frame, entityData, targetEntityData);
			}
		}

		#endregion

		#region private-methods

		private bool EvaluateCondition(Frame frame, CachedEntityData targetEntityData)
		{
			if (this.HasConditions == false)
			{
				return true;
			}
			return AdvancedCondition.EvaluateMultiple(frame, targetEntityData,
				this.LogicalOperator, this.Conditions);
		}

		/// <summary>
		/// Only a non-negative end frame counts, and it is reached only once currentFrame is
		/// strictly greater than it.
		/// </summary>
		private bool HasReachedEndFrame(int currentFrame)
		{
			int endFrame = this.GetEndFrame();
			return endFrame >= 0 && currentFrame > endFrame;
		}

		/// <summary>
		/// Cached sets take priority. If the frame hash set cannot be resolved, nothing is
		/// recorded, and HasBeenExecuted then keeps returning false.
		/// </summary>
		protected unsafe void MarkAsExecuted(Frame frame, CachedEntityData entityData) {

			if (entityData.HasCachedHashSets) {
				entityData.ExecutedBehaviours.Add(this.Guid);
				return;
			}

			if (frame.TryResolveHashSet(entityData.StateMachine->ExecutedBehaviours, out QHashSet<AssetGuid> hashSet)) {
				hashSet.Add(this.Guid);
			}
		}

		/// <summary>
		/// An unresolved frame hash set counts as not executed.
		/// </summary>
		private unsafe bool HasBeenExecuted(Frame frame, CachedEntityData entityData) {

			if (entityData.HasCachedHashSets) {
				return entityData.ExecutedBehaviours.Contains(this.Guid);
			}

			return frame.TryResolveHashSet(entityData.StateMachine->ExecutedBehaviours, out QHashSet<AssetGuid> hashSet) && hashSet.Contains(this.Guid);
		}

		/// <summary>
		/// Same storage choice as MarkAsExecuted, applied to the finished set.
		/// </summary>
		protected unsafe void MarkAsFinished(Frame frame, CachedEntityData entityData) {
			if (entityData.HasCachedHashSets) {
				entityData.FinishedBehaviours.Add(this.Guid);
				return;
			}

			if (frame.TryResolveHashSet(entityData.StateMachine->FinishedBehaviours, out QHashSet<AssetGuid> hashSet)) {
				hashSet.Add(this.Guid);
			}
		}

		private unsafe bool IsFinished(Frame frame, CachedEntityData entityData) {

			if (entityData.HasCachedHashSets) {
				return entityData.FinishedBehaviours.Contains(this.Guid);
			}

			return frame.TryResolveHashSet(entityData.StateMachine->FinishedBehaviours, out QHashSet<AssetGuid> hashSet) && hashSet.Contains(this.Guid);
		}

		/// <summary>
		/// The call is passed to the target's state machine with the event's group name and
		/// execution mode. It does nothing when the target has no state machine.
		/// </summary>
		protected unsafe void ExecuteGroup(Frame frame, CachedEntityData targetEntityData, ExecuteGroupEvent GroupToExecute) {

			if (targetEntityData.StateMachine == null) {
				return;
			}

			targetEntityData.StateMachine->ExecuteGroup(frame, targetEntityData, GroupToExecute.GroupName, GroupToExecute.ExecutionMode);
		}
		
		#endregion
	}
}
