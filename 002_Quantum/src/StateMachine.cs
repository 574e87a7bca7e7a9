/*
 * Drives a per-entity state machine whose states come from a StateMachineData asset and are
 * tracked by name hashes. Each Update runs the asset's OnUpdate state, advances the current
 * state's scaled frame timer, runs that state's update, then applies any change queued in
 * NextStateHash. ChangeState only queues a target. EvaluateStateChange and ChangeStateInternal
 * consume it: they spend moveset-limit uses, run Exit on the old state and Enter on the new one,
 * then re-check the queue, so changes requested during Exit or Enter chain within the same tick.
 * CurrentStateHashOverride temporarily redirects which state counts as current while another
 * state's behaviours run. Values holds named fixed-point variables in frame-allocated memory.
 */
using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;
using Quantum.Inspector;

namespace Quantum 
{
  /// <summary>
  /// Fields sit at fixed byte offsets. Collections are kept as raw frame-heap pointers and exposed
  /// through the typed wrapper properties below.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct StateMachine : IComponent {
    /// <summary>
    /// Name hash of the state last entered, or -1 after Initialize; GetCurrentStateHash falls back
    /// to it when no override is set.
    /// </summary>
    [FieldOffset(0)]
    [HideInInspector]
    public Int32 CurrentStateHash;
    /// <summary>
    /// When not -1, this replaces CurrentStateHash as the effective current state.
    /// ExecuteStateFromHash sets it while a state's behaviours run, and ChangeStateInternal resets
    /// it.
    /// </summary>
    [FieldOffset(4)]
    [HideInInspector]
    public Int32 CurrentStateHashOverride;
    /// <summary>
    /// Pending target state hash, where 0 means nothing is queued.
    /// </summary>
    [FieldOffset(8)]
    [HideInInspector]
    public Int32 NextStateHash;
    [FieldOffset(12)]
    [HideInInspector]
    public Int32 PreviousStateHash;
    /// <summary>
    /// Number of state changes since the last Update reset. ChangeStateInternal refuses further
    /// changes once it reaches 10.
    /// </summary>
    [FieldOffset(16)]
    [HideInInspector]
    public Int32 StateChangesInFrame;
    [FieldOffset(20)]
    public QBoolean Active;
    [FieldOffset(24)]
    [HideInInspector]
    [FramePrinter.PtrQHashSet(typeof(AssetGuid))]
    private Ptr ExecutedBehavioursPtr;
    [FieldOffset(28)]
    [HideInInspector]
    [FramePrinter.PtrQHashSet(typeof(AssetGuid))]
    private Ptr FinishedBehavioursPtr;
    [FieldOffset(32)]
    [HideInInspector]
    [FramePrinter.PtrQList(typeof(ScheduledBehaviour))]
    private Ptr ScheduledBehavioursPtr;
    [FieldOffset(36)]
    [HideInInspector]
    [FramePrinter.PtrQList(typeof(Int32))]
    private Ptr UpdateExtraGroupsPtr;
    [FieldOffset(40)]
    [HideInInspector]
    [FramePrinter.PtrQDictionary(typeof(QString128), typeof(FP))]
    private Ptr ValuesPtr;
    [FieldOffset(48)]
    public AssetRefStateMachineData StateMachineData;
    [FieldOffset(56)]
    public EntityRef Entity;
    [FieldOffset(64)]
    [HideInInspector]
    public FP SpeedMultiplier;
    /// <summary>
    /// Elapsed frames in the current state, scaled by a speed multiplier and zeroed on every state
    /// change; GetStateFrame rounds it.
    /// </summary>
    [FieldOffset(72)]
    [HideInInspector]
    public FP StateTime;
    /// <summary>
    /// Extra time added to StateTime on the next Update that finds the current state, then zeroed.
    /// </summary>
    [FieldOffset(80)]
    [HideInInspector]
    public FP TimeSinceLastUpdate;
    [FieldOffset(88)]
    [HideInInspector]
    public FP UpdateCooldown;
    [FieldOffset(96)]
    [HideInInspector]
    public QString64 CurrentStateName;
    
    /// <summary>
    /// Each get wraps the stored pointer in a new typed handle, and each set keeps only the
    /// handle's pointer; the collection itself lives in the frame heap.
    /// </summary>
    public QHashSetPtr<AssetGuid> ExecutedBehaviours
    {
      get => new QHashSetPtr<AssetGuid>(ExecutedBehavioursPtr);
      set => ExecutedBehavioursPtr = value.Ptr;
    }
    
    public QHashSetPtr<AssetGuid> FinishedBehaviours
    {
      get => new QHashSetPtr<AssetGuid>(FinishedBehavioursPtr);
      set => FinishedBehavioursPtr = value.Ptr;
    }
    
    public QListPtr<ScheduledBehaviour> ScheduledBehaviours
    {
      get => new QListPtr<ScheduledBehaviour>(ScheduledBehavioursPtr);
      set => ScheduledBehavioursPtr = value.Ptr;
    }
    
    public QListPtr<Int32> UpdateExtraGroups
    {
      get => new QListPtr<Int32>(UpdateExtraGroupsPtr);
      set => UpdateExtraGroupsPtr = value.Ptr;
    }
    
    public QDictionaryPtr<QString128, FP> Values
    {
      get => new QDictionaryPtr<QString128, FP>(ValuesPtr);
      set => ValuesPtr = value.Ptr;
    }
    /// <summary>
    /// Folds every field into the seed 1063, multiplying by 31 in unchecked arithmetic so overflow
    /// wraps. The collections contribute their pointers, not their contents.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 1063;
        hash = hash * 31 + Active.GetHashCode();
        hash = hash * 31 + CurrentStateHash.GetHashCode();
        hash = hash * 31 + CurrentStateHashOverride.GetHashCode();
        hash = hash * 31 + CurrentStateName.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + ExecutedBehavioursPtr.GetHashCode();
        hash = hash * 31 + FinishedBehavioursPtr.GetHashCode();
        hash = hash * 31 + NextStateHash.GetHashCode();
        hash = hash * 31 + PreviousStateHash.GetHashCode();
        hash = hash * 31 + ScheduledBehavioursPtr.GetHashCode();
        hash = hash * 31 + SpeedMultiplier.GetHashCode();
        hash = hash * 31 + StateChangesInFrame.GetHashCode();
        hash = hash * 31 + StateMachineData.GetHashCode();
        hash = hash * 31 + StateTime.GetHashCode();
        hash = hash * 31 + TimeSinceLastUpdate.GetHashCode();
        hash = hash * 31 + UpdateCooldown.GetHashCode();
        hash = hash * 31 + UpdateExtraGroupsPtr.GetHashCode();
        hash = hash * 31 + ValuesPtr.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Values is freed here; DestroyObjectsSystem's removal signal, which runs first, frees the
    /// other collections. Then all stored pointers are reset.
    /// </summary>
    public unsafe void ClearPointers(Frame f, EntityRef entity)
    {
      // Freed only when a pointer is stored. Zeroing afterwards stops the removed component from
      // referencing memory it no longer owns.
      if (ValuesPtr != default) f.FreeDictionary(Values);
      ExecutedBehavioursPtr = default;
      FinishedBehavioursPtr = default;
      ScheduledBehavioursPtr = default;
      UpdateExtraGroupsPtr = default;
      ValuesPtr = default;
    }
    /// <summary>
    /// Removal callback that reinterprets the raw component memory and clears its pointers in
    /// place.
    /// </summary>
    public static unsafe void OnRemoved(FrameBase frame, EntityRef entity, void* ptr) {
      var p = (StateMachine*)ptr;
      p->ClearPointers((Frame)frame, entity);
    }
    /// <summary>
    /// Both hashes start at the -1 sentinel, so no state is current until ChangeStateInternal
    /// enters one. NextStateHash is not touched here.
    /// </summary>
    public void Initialize(Frame frame, EntityRef entity, AssetRefStateMachineData stateMachineDataRef)
    {
      Active = true;
      Entity = entity;
      StateMachineData = stateMachineDataRef;
      CurrentStateHash = -1;
      CurrentStateHashOverride = -1;
    }
    public unsafe void Update(Frame frame)
    {
      //Don't update if the entity is in HitLag
      if (EntityUtils.TryGetCombat(frame, Entity, out Combat* combat) && combat->IsInHitLag()) return;
      
      //Reset number of state changes for the internal circuit break
      StateChangesInFrame = 0;
      
      // Built once and shared by the OnUpdate state and the current state for this tick.
      var cachedEntityData = CachedEntityData.Create(frame, Entity, true);

      // If the asset cannot be found, the whole tick is skipped, including any queued change.
      if (frame.TryFindAsset(StateMachineData, out StateMachineData stateMachineData))
      {
        //Execute OnUpdate state
        ExecuteStateFromHash(frame, stateMachineData.OnUpdateState.Hash, stateMachineData, cachedEntityData);
        
        //Execute the current selected state
        if (stateMachineData.TryGetState(frame, GetCurrentStateHash(), out State state))
        {
          // Defaults to normal speed. The entity modifier target's multiplier scales the timer,
          // not this component's SpeedMultiplier field.
          var modifier = FP._1;

          if (EntityUtils.TryGetEntityModifierTarget(frame, Entity, out var entityModifierTarget))
            modifier = entityModifierTarget->EntityModifier.SpeedMultiplier;

          StateTime = FrameCountUtils.UpdateFrameCounter(frame, StateTime, modifier);
          StateTime += TimeSinceLastUpdate;
          
          //Reset time since the last update now that the frame is already added
          TimeSinceLastUpdate = FP._0;
          
          // The state's update is skipped while StateTime still rounds to frame 0.
          var roundedStateTime = FrameCountUtils.RoundFrame(StateTime);
          if (roundedStateTime != 0)
          {
            state.Update(frame, cachedEntityData, roundedStateTime);
          }
        }
        
        // Runs after the state's update, so targets queued by this tick's behaviours are entered
        // before the next tick.
        EvaluateStateChange(frame);
      }
    }
    /// <summary>
    /// Only queues the change, storing the found state's own name hash. An unknown hash leaves any
    /// earlier queued target untouched. With changeImmediately, the queue is drained now instead of
    /// at the end of Update.
    /// </summary>
    public void ChangeState(Frame frame, Int32 stateHash, bool changeImmediately = false)
    {
      // 0 is the "nothing queued" value of NextStateHash, so it cannot name a target.
      if (stateHash == 0) return;
      
      //Set the next state hash
      if (frame.TryFindAsset(StateMachineData, out StateMachineData stateMachineData))
      {
        if (stateMachineData.TryGetState(frame, stateHash, out State nextState))
        {
          NextStateHash = nextState.Name.Hash;
        }
      }
      
      if (changeImmediately) EvaluateStateChange(frame);
    }
    private void EvaluateStateChange(Frame frame)
    {
      if (NextStateHash != 0)
      {
        // NextStateHash is cleared before the change runs. This lets Exit or Enter behaviours
        // queue a new target, which the trailing call in ChangeStateInternal then picks up.
        var nextStateHash = NextStateHash;

        NextStateHash = 0;
        
        ChangeStateInternal(frame, nextStateHash);
      }
    }
    private unsafe void ChangeStateInternal(Frame frame, Int32 nextStateHash)
    {
      //Change the state on the state machine
      if (frame.TryFindAsset(StateMachineData, out StateMachineData stateMachineData))
      {
        if (stateMachineData.TryGetState(frame, nextStateHash, out State nextState))
        {
          // Move limits apply only when the entity has a moveset limiter, a resolvable limit
          // dictionary and a physics body; otherwise the change is never limited.
          if (EntityUtils.TryGetMovesetLimiter(frame, Entity, out MovesetLimiter* movesetLimiter) && 
              frame.TryResolveDictionary(movesetLimiter->AvailableMoves, out QDictionary<int, MoveLimit> movesetLimitDictionary) &&
              EntityUtils.TryGetPhysicsBody(frame, Entity, out PhysicsBody* physicsBody))
          {
            // The state's move name hash keys its limit. Zero or negative uses cancel the change,
            // and since NextStateHash is already cleared the request is dropped, not retried.
            // Otherwise one use is spent only when grounding matches the spend flags: an airborne
            // change with SpendInAir false costs nothing, while a grounded one with SpendGrounded
            // true drops the count from, say, 2 to 1.
            if (movesetLimitDictionary.TryGetValuePointer(nextState.MoveName.Hash, out MoveLimit* playerMoveLimit))
            {
              if (playerMoveLimit->UsesAvailable <= 0)
                return;

              if (!physicsBody->Grounded && playerMoveLimit->SpendInAir)
                playerMoveLimit->UsesAvailable -= 1;
              else if (physicsBody->Grounded && playerMoveLimit->SpendGrounded)
                playerMoveLimit->UsesAvailable -= 1;
            }

            // Additional moves spend their own uses the same way, but an exhausted one is simply
            // skipped and never blocks the change.
            for (int i = 0; i < nextState.AdditionalExecutedMoves.Length; i++)
            {
              if (movesetLimitDictionary.TryGetValuePointer(nextState.AdditionalExecutedMoves[i].Hash, out MoveLimit* additionalMoveLimit))
              {
                if (additionalMoveLimit->UsesAvailable <= 0)
                  continue;
                
                if (!physicsBody->Grounded && additionalMoveLimit->SpendInAir)
                  additionalMoveLimit->UsesAvailable -= 1;
                else if (physicsBody->Grounded && additionalMoveLimit->SpendGrounded)
                  additionalMoveLimit->UsesAvailable -= 1;
              }
            }
          }

          //Circuit breaker, something is wrong!
          if (StateChangesInFrame >= 10)
          {
            Log.Error("IMPORTANT: More than 10 state changes in the same frame, detected on " + nextState.Name.Value + " state");
            return;
          }
          
          //Execute the exit behaviours on the current state
          var cachedEntityData = CachedEntityData.Create(frame, Entity, false);
          // Exit runs on the stored CurrentStateHash, not on any override.
          if (stateMachineData.TryGetState(frame, this.CurrentStateHash, out State currentState))
          {
            currentState.Exit(frame, cachedEntityData);
          }
          
          //Increment the state changes in the current frame
          StateChangesInFrame++;

          //Reset state time
          StateTime = 0;
          
          //Set the previous state to the current one
          PreviousStateHash = CurrentStateHash;
          
          //Set the current state name
          CurrentStateName = nextState.Name.Value;
          
          //Change to the next state
          CurrentStateHash = nextState.Name.Hash;
          
          // Clearing the override makes the new state the effective current state for Enter and
          // for later queries.
          CurrentStateHashOverride = -1;
          
          //Clear the animation event already fired since we are changing state
          if (cachedEntityData.CustomAnimator != null)
            cachedEntityData.CustomAnimator->ClearAnimationFinishEvents(frame);

          //Execute the Enter behaviours on the new state
          nextState.Enter(frame, cachedEntityData);
        }
      }
      
      // Drains any target queued during Exit or Enter, recursing back into ChangeStateInternal.
      // The counter check above bounds this at ten changes between Update resets.
      EvaluateStateChange(frame);
    }
    /// <summary>
    /// Mirrors the limit check in ChangeStateInternal without spending anything. It returns false
    /// only when the state's move limit exists and has no uses left. A missing asset, an unknown
    /// state or an absent limiter counts as available, and grounding is not considered.
    /// </summary>
    public unsafe Boolean IsStateAvailable(Frame frame, int nextStateHash)
    {
      if (frame.TryFindAsset(StateMachineData, out StateMachineData stateMachineData))
      {
        if (stateMachineData.TryGetState(frame, nextStateHash, out State nextState))
        {
          if (EntityUtils.TryGetMovesetLimiter(frame, Entity, out MovesetLimiter* movesetLimiter) && 
              frame.TryResolveDictionary(movesetLimiter->AvailableMoves, out QDictionary<int, MoveLimit> movesetLimitDictionary))
          {
            // Looked up by the state's move name hash, as ChangeStateInternal keys limits.
            if (movesetLimitDictionary.TryGetValuePointer(nextState.MoveName.Hash, out MoveLimit* playerMoveLimit))
            {
              if (playerMoveLimit->UsesAvailable <= 0)
                return false;
            }
          }
        }
      }
      
      return true;
    }
    /// <summary>
    /// Returns 0 when the dictionary can't be resolved or has no entry for the name, so a missing
    /// variable reads the same as a stored 0.
    /// </summary>
    public FP GetVariable(Frame frame, string valueName)
    {
      if (frame.TryResolveDictionary(Values, out QDictionary<QString128, FP> valuesDictionary) &&
        valuesDictionary.TryGetValue(valueName, out FP value))
      {
        return value;
      }
      
      return FP._0;
    }
    /// <summary>
    /// Writes through a pointer into an existing entry only; unknown names are ignored rather than
    /// added.
    /// </summary>
    public unsafe void SetVariable(Frame frame, string valueName, FP value)
    {
      if (frame.TryResolveDictionary(Values, out QDictionary<QString128, FP> valuesDictionary) &&
        valuesDictionary.TryGetValuePointer(valueName, out FP* variable))
      {
        *variable = value;
      }
    }
    /// <summary>
    /// Hashes are returned as fixed-point numbers. CurrentState reports the stored hash and ignores
    /// any override. Unlisted variables read as 0.
    /// </summary>
    public FP GetValue(Frame frame, StateMachineVariable variable)
    {
      switch (variable)
      {
        case StateMachineVariable.Active:
          return (Boolean)Active ? FP._1 : FP._0;
        case StateMachineVariable.CurrentState:
          return CurrentStateHash;
        case StateMachineVariable.PreviousState:
          return PreviousStateHash;
        case StateMachineVariable.SpeedMultiplier:
          return SpeedMultiplier;
        case StateMachineVariable.StateTime:
          return StateTime;
      }
      
      return FP._0;
    }
    /// <summary>
    /// Only Active is writable; every other variable is ignored.
    /// </summary>
    public void SetValue(Frame frame, StateMachineVariable variable, FP value)
    {
      switch (variable)
      {
        case StateMachineVariable.Active:
          Active = FPUtility.ToBoolean(value);
          break;
      }
    }
    /// <summary>
    /// Looks up the effective current state, so during ExecuteStateFromHash the executed state's
    /// groups are used.
    /// </summary>
    public void ExecuteEventGroup(Frame frame, StateGroupEvent groupEvent)
    {
      var cachedEntityData = CachedEntityData.Create(frame, Entity, false);
      if (frame.TryFindAsset(StateMachineData, out StateMachineData stateMachineData) && 
          stateMachineData.TryGetState(frame, GetCurrentStateHash(), out State state))
      {
        state.ExecuteEventGroup(frame, cachedEntityData, groupEvent);
      }
    }
    public void ExecuteGroup(Frame frame, HashString groupName, StateGroupExecutionMode executionMode)
    {
      var cachedEntityData = CachedEntityData.Create(frame, Entity, false);
      ExecuteGroup(frame, cachedEntityData, groupName, executionMode);
    }
    public void ExecuteGroup(Frame frame, Int32 groupHash, StateGroupExecutionMode executionMode)
    {
      // Only Hash is set; the HashString's other fields keep their defaults.
      var groupName = new HashString()
      {
        Hash = groupHash
      }; 
      
      var cachedEntityData = CachedEntityData.Create(frame, Entity, false);
      ExecuteGroup(frame, cachedEntityData, groupName, executionMode);
    }
    public void ExecuteGroup(Frame frame, CachedEntityData cachedEntityData, HashString groupName, StateGroupExecutionMode executionMode)
    {
      // A zero hash or None mode returns before any asset lookup.
      if(groupName.Hash == 0 || executionMode == StateGroupExecutionMode.None)
        return;
        
      if (frame.TryFindAsset(StateMachineData, out StateMachineData stateMachineData) && 
          stateMachineData.TryGetState(frame, GetCurrentStateHash(), out State state))
      {
        state.ExecuteStateGroup(frame, cachedEntityData, groupName, executionMode);
      }
    }
    /// <summary>
    /// The out flags report which branch ran, not whether the change or execution took effect; any
    /// other mode leaves both false.
    /// </summary>
    public void NotifyStateEvent(Frame frame, StateNotificationMode notificationMode, Int32 stateHash, out bool changedState, out bool executedState)
    {
      changedState = false;
      executedState = false;
      
      switch (notificationMode)
      {
        case StateNotificationMode.ChangeState:
          ChangeState(frame, stateHash, true);
          changedState = true;
          break;
        
        case StateNotificationMode.ExecuteState:
          ExecuteStateFromHash(frame, stateHash);
          executedState = true;
          break;
      }
    }
    /// <summary>
    /// Runs a state's behaviours without making it the stored current state.
    /// </summary>
    public void ExecuteStateFromHash(Frame frame, Int32 stateHash)
    {
      if (frame.TryFindAsset(StateMachineData, out StateMachineData stateMachineData))
      {
        //Execute the current selected state
        var cachedEntityData = CachedEntityData.Create(frame, Entity, false);
        ExecuteStateFromHash(frame, stateHash, stateMachineData, cachedEntityData);
      }
    }
    /// <summary>
    /// Sets the override temporarily so behaviours see the executed state as current. Afterwards,
    /// the previous effective hash is restored only if the effective hash still equals the executed
    /// state; if a behaviour changed state immediately, the new state is kept. Example: with
    /// CurrentStateHash 7 and override -1, executing state 3 sets the override to 3. Afterwards the
    /// getter returns 3, so the override becomes 7, and the getter still yields 7.
    /// </summary>
    private void ExecuteStateFromHash(Frame frame, Int32 stateHash, StateMachineData stateMachineData, CachedEntityData entityData)
    {
      if (stateMachineData.TryGetState(frame, stateHash, out State state))
      {
        // A state without behaviours returns before the override is touched.
        if (state.Behaviours == null)
          return;
        
        var currentStateHash = GetCurrentStateHash();
        CurrentStateHashOverride = state.Name.Hash;
        
        //Execute behaviours
        for (int i = 0; i < state.Behaviours.Length; i++)
        {
          state.Behaviours[i].Execute(frame, entityData);
        }

        if (GetCurrentStateHash() == state.Name.Hash)
          CurrentStateHashOverride = currentStateHash;
      }
    }
    public Int32 GetCurrentStateHash()
    {
      // -1 means no override is active.
      if (CurrentStateHashOverride != -1)
        return CurrentStateHashOverride;
      
      return CurrentStateHash;
    }
    public Int32 GetStateFrame()
    {
      return FrameCountUtils.RoundFrame(StateTime);
    }
    /// <summary>
    /// True only when the effective state matches and no change is queued, so a state about to be
    /// left counts as inactive.
    /// </summary>
    public Boolean IsStateActive(Int32 stateIndex)
    {
      return GetCurrentStateHash() == stateIndex && NextStateHash == 0;
    }
  }
}
