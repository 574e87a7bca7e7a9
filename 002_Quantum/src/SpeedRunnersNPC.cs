/*
 * Drives a computer-controlled runner by building an Input each frame and writing it into the
 * entity's InputBuffer, as a player's stick and buttons would. Initialize copies per-difficulty
 * tuning from the StellarNPC settings and sets the starting direction. Update checks that the NPC
 * is present, has a physics body and is active, then calls SendInputs and limits horizontal speed.
 * SendInputs merges several sources: queued timed actions in the ActionData list filled by
 * StartAction, freeze handling, direction steering set through ToggleDirection, item use decided
 * by EquipmentLogic, and dodge flags set by TriggerSlideDodge and JumpingDodge. All countdowns
 * live in the component's fields, so they carry over from frame to frame until Reset clears part
 * of them.
 */
namespace Quantum {
  using Core;
  using Photon.Deterministic;
  using Photon.Analyzer;
  using System;
  using System.Collections.Generic;
  using System.Runtime.InteropServices;
  using Quantum.Inspector;
	public unsafe partial struct SpeedRunnersNPC : IComponent {
		[FieldOffset(0)]
		[HideInInspector]
		public Int32 DodgeChance;
		[FieldOffset(4)]
		[HideInInspector]
		public Int32 ItemUses;
		[FieldOffset(8)]
		[HideInInspector]
		public QBoolean JumpDodge;
		[FieldOffset(12)]
		[HideInInspector]
		public QBoolean UnfreezeToggle;
		/// <summary>
		/// Raw handle of the queued-action list; code reaches it through the ActionData property
		/// and frame.TryResolveList, never directly.
		/// </summary>
		[FieldOffset(16)]
		[HideInInspector]
		[FramePrinter.PtrQListAttribute(typeof(ActionData))]
		private Ptr ActionDataPtr;
		[FieldOffset(24)]
		[HideInInspector]
		public RunningDirection RunningDirection;
		[FieldOffset(20)]
		[HideInInspector]
		public RunningDirection DelayDirection;
		[FieldOffset(28)]
		[HideInInspector]
		public RunningDirection TemporaryDirection;
		[FieldOffset(32)]
		[HideInInspector]
		public EntityRef Entity;
		[FieldOffset(40)]
		[HideInInspector]
		public FP ChangeDirectionDelay;
		[FieldOffset(48)]
		[HideInInspector]
		public FP MaxSpeed;
		[FieldOffset(56)]
		[HideInInspector]
		public FP SlideDodgeFrames;
		[FieldOffset(64)]
		[HideInInspector]
		public FP SlideDodgeTriggerCooldownFrames;
		[FieldOffset(72)]
		[HideInInspector]
		public FP TackleChance;
		[FieldOffset(80)]
		[HideInInspector]
		public FP TackleCooldown;
		[FieldOffset(88)]
		[HideInInspector]
		public FP TackleRunningCooldown;
		[FieldOffset(96)]
		[HideInInspector]
		public FP TemporaryDirectionFrames;
		[FieldOffset(104)]
		[HideInInspector]
		public FP UnFreezeCooldown;
		[FieldOffset(112)]
		[HideInInspector]
		public FP UnFreezeSpeed;
		[FieldOffset(120)]
		[HideInInspector]
		public FP UseCooldown;
		[FieldOffset(128)]
		[HideInInspector]
		public FPVector2 ItemPosition;
		/// <summary>
		/// Only resets the handle to default when the component is removed; nothing here releases
		/// list memory.
		/// </summary>
		public void ClearPointers(Frame f, EntityRef entity) {
			ActionDataPtr = default;
		}
		public static void OnRemoved(Core.FrameBase frame, EntityRef entity, void* ptr) {
			var p = (SpeedRunnersNPC*)ptr;
			p->ClearPointers((Frame)frame, entity);
		}
		/// <summary>
		/// Wraps the raw Ptr in a typed QListPtr on each read; the setter keeps only the pointer
		/// value.
		/// </summary>
		public Quantum.Collections.QListPtr<ActionData> ActionData  {
			get => new Quantum.Collections.QListPtr<ActionData>(ActionDataPtr);
			set => ActionDataPtr = value.Ptr;
		}
		/// <summary>
		/// Seeded with 1021, with 31 as the multiplier for every field. Enum fields are mixed in as
		/// their integer value, and the list is hashed by its pointer, not its contents.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				var hash = 1021;
				hash = hash * 31 + ActionDataPtr.GetHashCode();
				hash = hash * 31 + ChangeDirectionDelay.GetHashCode();
				hash = hash * 31 + (int)DelayDirection;
				hash = hash * 31 + DodgeChance.GetHashCode();
				hash = hash * 31 + Entity.GetHashCode();
				hash = hash * 31 + ItemPosition.GetHashCode();
				hash = hash * 31 + ItemUses.GetHashCode();
				hash = hash * 31 + JumpDodge.GetHashCode();
				hash = hash * 31 + MaxSpeed.GetHashCode();
				hash = hash * 31 + (int)RunningDirection;
				hash = hash * 31 + SlideDodgeFrames.GetHashCode();
				hash = hash * 31 + SlideDodgeTriggerCooldownFrames.GetHashCode();
				hash = hash * 31 + TackleChance.GetHashCode();
				hash = hash * 31 + TackleCooldown.GetHashCode();
				hash = hash * 31 + TackleRunningCooldown.GetHashCode();
				hash = hash * 31 + (int)TemporaryDirection;
				hash = hash * 31 + TemporaryDirectionFrames.GetHashCode();
				hash = hash * 31 + UnFreezeCooldown.GetHashCode();
				hash = hash * 31 + UnFreezeSpeed.GetHashCode();
				hash = hash * 31 + UnfreezeToggle.GetHashCode();
				hash = hash * 31 + UseCooldown.GetHashCode();
				return hash;
			}
		}
	}
	#pragma warning restore 1591
}
namespace Quantum {
  using Core;
  using Photon.Deterministic;
  using Physics2D;
  using Physics3D;
  using Collections;
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  #pragma warning disable 3021
  [StructLayout(LayoutKind.Explicit)]
  unsafe public partial struct SpeedRunnersNPC {
    public void Initialize(Frame frame, EntityRef entity, Int32 facingDirection)
    {
        // Entity is stored first, so it is set even when the StellarNPC lookup below fails and the
        // method returns early.
        Entity = entity;

        if (EntityUtils.TryGetStellarNPC(frame, Entity, out StellarNPC *stellarNPC) == false)
        {
            return;
        }

        var simulationConfig = frame.SimulationConfig;
        var npcDifficultySettingsData    = simulationConfig.GetNPCSettingsData(frame).DifficultyData;
        // Tuning is chosen by indexing the difficulty table with the StellarNPC's Difficulty
        // value.
        var difficultySettingsData       = npcDifficultySettingsData[stellarNPC->Difficulty];

        DodgeChance       = difficultySettingsData.DodgeChance;
        UnFreezeSpeed     = difficultySettingsData.UnfreezeSpeed;
        TackleChance      = difficultySettingsData.TackleChance;
        TackleCooldown    = difficultySettingsData.TackleCooldown;

        // A zero or negative MaxSpeed in the settings leaves the current value untouched, and
        // Update then skips the clamp.
        if (difficultySettingsData.MaxSpeed > 0)
        {
            MaxSpeed = difficultySettingsData.MaxSpeed;
        }

        // Only the value 1 selects Right; any other value, such as 0 or -1, makes the NPC run
        // Left.
        if (facingDirection == 1)
        {
            RunningDirection = RunningDirection.Right;
        }
        else
        {
            RunningDirection = RunningDirection.Left;
        }

        // DelayDirection is made to match so the delay check in SendInputs does not switch
        // direction on the first frames.
        DelayDirection = RunningDirection;
    }

    public void Update(Frame frame, EntityRef entity) {
        // The StellarNPC is looked up through the stored Entity, while the physics body below uses
        // the entity argument.
        if (EntityUtils.TryGetStellarNPC(frame, Entity, out StellarNPC *stellarNPC) == false)
        {
            return;
        }

        if (EntityUtils.TryGetPhysicsBody(frame, entity, out PhysicsBody* physicsBody) == false)
        {
            return;
        }

        if (stellarNPC->Active == false)
        {
            return;
        }

        // A fresh Input each frame means no flag or stick value carries over unless SendInputs
        // sets it again.
        var input = new Input();

        SendInputs(frame, input);

        if (MaxSpeed > 0)
        {
            // Applied after the inputs are sent and skipped when MaxSpeed is zero or negative.
            physicsBody->ClampVelocityX(MaxSpeed);
        }
    }

    public void SendInputs(Frame frame, Quantum.Input input)
    {
	    // Without a SpeedRunnersCharacter nothing is processed, so no countdown advances and no
	    // input is written this frame.
	    if (EntityUtils.TryGetSpeedRunnersCharacter(frame, Entity, out var speedRunnersCharacter) == false)
	    {
		    return;
	    }

        var gameplayInputSettingsData = frame.SimulationConfig.GetGameplayInputSettingsData(frame);

        if (frame.TryResolveList(ActionData, out var actionDataList))
	    {
			// Entries are handled in list order, so an overridden entry clears only the flags
			// added by entries before it; entries after it can still add flags.
			for (int actionIndex = 0; actionIndex < actionDataList.Count; actionIndex++)
			{
				var actionData = actionDataList.GetPointer(actionIndex);

				//Prepare frame
				if (FrameCountUtils.IsFrameCountDownComplete(actionDataList[actionIndex].FrameDelay) == false)
				{
					// Delay hasn't ended so add the frames to the duration
					actionData->FrameDelay = FrameCountUtils.UpdateFrameCountdown(frame, actionData->FrameDelay);

					// While the delay runs, the entry's flag is not applied and its Frames are
					// left unchanged.
					continue;
				}

				if (actionData->Overriden)
				{
					// Inputs cleared so other players can't cancel the action
					actionData->Overriden = false;

					// This replaces every flag gathered so far this frame, and the overridden
					// entry adds none of its own flags.
					input.InputFlag = InputFlag.None;

					continue;
				}

				if (FrameCountUtils.IsFrameCountDownComplete(actionDataList[actionIndex].Frames) == false)
				{
					// The flag is ORed in, so several active actions can press different buttons
					// in the same frame.
					input.InputFlag |= actionDataList[actionIndex].Flag;
					actionData->Frames = FrameCountUtils.UpdateFrameCountdown(frame, actionData->Frames);
				}
			}
	    }

	    // While frozen, no stick value is set, so the stick stays at the Input default.
	    if (speedRunnersCharacter->IsFrozen(frame))
        {
	        if (UnfreezeToggle)
	        {
		        // This assignment replaces the flags from queued actions instead of adding to
		        // them.
		        input.InputFlag = InputFlag.Slide;
	        }

            // Whenever the countdown reports complete, the toggle flips and the cooldown reloads
            // from UnFreezeSpeed, so Slide is pressed and released in alternating stretches.
            if (FrameCountUtils.IsFrameCountDownComplete(UnFreezeCooldown))
	        {
		        UnfreezeToggle = !UnfreezeToggle;
		        UnFreezeCooldown = UnFreezeSpeed;
	        }

	        UnFreezeCooldown = FrameCountUtils.UpdateFrameCountdown(frame, UnFreezeCooldown);
        }

        else if (TemporaryDirection != RunningDirection.Stop)
        {
            // A temporary direction takes priority over normal steering and tackling until its
            // frame count completes.
            if (TemporaryDirection == RunningDirection.Right)
            {
                input.LeftStickX = 120;
            }
            else if (TemporaryDirection == RunningDirection.Left)
            {
                input.LeftStickX = -120;
            }

            if (FrameCountUtils.IsFrameCountDownComplete(TemporaryDirectionFrames))
            {
                // Setting it back to Stop hands control back to the normal steering branch from
                // the next frame.
                TemporaryDirection = RunningDirection.Stop;
            }

            else
            {
                TemporaryDirectionFrames = FrameCountUtils.UpdateFrameCountdown(frame, TemporaryDirectionFrames);
            }
        }

        else
        {
	        // Tackles are only tried in normal steering, never while frozen or moving in a
	        // temporary direction.
	        TacklePlayer(frame);

	        if (FrameCountUtils.IsFrameCountDownComplete(ChangeDirectionDelay) == false)
	        {
				// Delay hasn't ended so add the frames to the duration
				ChangeDirectionDelay = FrameCountUtils.UpdateFrameCountdown(frame, ChangeDirectionDelay);
	        }
	        else
	        {
		        // The direction requested by ToggleDirection takes effect only once
		        // ChangeDirectionDelay has completed.
		        RunningDirection = DelayDirection;
	        }

	        if (RunningDirection == RunningDirection.Right)
	        {
				input.LeftStickX = 120;
	        }
	        else if (RunningDirection == RunningDirection.Left)
	        {
				input.LeftStickX = -120;
	        }
            else
            {
				// With Stop, or any value other than Left or Right, the stick is centred.
				input.LeftStickX = 0;
            }
        }


        // Item use is checked every frame in all three branches, with the equipped item ID passed
        // as the key.
        if (EquipmentLogic(frame, speedRunnersCharacter->EquipedItemID))
        {
            input.InputFlag |= InputFlag.UsePickup;
        }

        if (FrameCountUtils.IsFrameCountDownComplete(SlideDodgeFrames) == false)
        {
            SlideDodgeFrames = FrameCountUtils.UpdateFrameCountdown(frame, SlideDodgeFrames);
            // The slide is held for as long as the dodge countdown started by TriggerSlideDodge is
            // running.
            input.InputFlag |= InputFlag.Slide;
        }

        if (JumpDodge)
        {
            // Jump stays pressed every frame until JumpingDodge(false) or Reset clears the flag.
            input.InputFlag |= InputFlag.Jump;
        }

        // The dodge cooldown advances every frame, no matter which branch ran above.
        SlideDodgeTriggerCooldownFrames = FrameCountUtils.UpdateFrameCountdown(frame, SlideDodgeTriggerCooldownFrames);

        // If the entity has no InputBuffer the built input is dropped, but every countdown has
        // already advanced.
        if (EntityUtils.TryGetInputBuffer(frame, Entity, out InputBuffer* inputBuffer))
        {
	        (*inputBuffer).UpdateCurrentInput(input.InputFlag,
		        input.LeftStickX,
		        input.LeftStickY,
		        gameplayInputSettingsData.StickMinValues,
		        gameplayInputSettingsData.StickMaxValues);
	        (*inputBuffer).SaveCurrentInputInBuffer();
        }
    }

    /// <summary>
    /// Starts a 3-frame slide when the cooldown is over, the chance roll passes, and a character is
    /// behind within distance 2 while own X speed exceeds 15.
    /// </summary>
    public void TacklePlayer(Frame frame)
    {
        // While the tackle cooldown runs, it only advances; no roll or distance check happens.
        if (FrameCountUtils.IsFrameCountDownComplete(TackleRunningCooldown) == false)
        {
            TackleRunningCooldown = FrameCountUtils.UpdateFrameCountdown(frame, TackleRunningCooldown);
            return;
        }

        int result = MathUtils.Random(frame, 0, 100);
        // A roll above TackleChance aborts the tackle, so a higher value tackles more often; with
        // TackleChance 25, only rolls of 25 or less continue.
        if (result > TackleChance) return;

        if (EntityUtils.TryGetTransform(frame, Entity, out Transform2D* myTransform) &&
			EntityUtils.TryGetPhysicsBody(frame, Entity, out PhysicsBody* myPhysicsBody))
        {
	        var allCharacters = CharacterUtils.GetAllPlayableCharacters(frame);

            for (int i = 0; i < allCharacters.Count; i++)
	        {
		        var otherCharacter = allCharacters[i];

		        if (Entity == otherCharacter)
		        {
			        continue;
		        }

                if (EntityUtils.TryGetTransform(frame, otherCharacter, out Transform2D* otherTransform))
                    {
                        // isInFront stays true unless the other character is further along the
                        // running direction. With Stop it is always true, so a stopped NPC never
                        // tackles.
                        bool isInFront = true;

                        if (RunningDirection == RunningDirection.Right && myTransform->Position.X < otherTransform->Position.X)
                        {
                            isInFront = false;
                        }
                        else if (RunningDirection == RunningDirection.Left && myTransform->Position.X > otherTransform->Position.X)
			            {
                            isInFront = false;
			            }

                        FP distance = FPVector2.Distance(myTransform->Position, otherTransform->Position);

                        // For example, a target 1.5 units ahead while the NPC moves at horizontal
                        // speed 16 triggers a tackle; speed exactly 15 does not.
                        if (isInFront == false && distance < 2 &&
					        FPMath.Abs(myPhysicsBody->GetVelocity().X) > 15)
				        {
					        TackleRunningCooldown = TackleCooldown;
					        // The loop does not break, so two qualifying targets in one frame each
					        // stack another 3 slide frames. Nothing happens unless the list has an
					        // entry whose flag is Slide.
					        StartAction(frame, 3, InputFlag.Slide, VolumeMode.Stack, 0);
				        }
			        }
		        }
	        }
	}

    public void TriggerSlideDodge(Frame frame, Int32 framesDuration)
    {
        if (FrameCountUtils.IsFrameCountDownComplete(SlideDodgeTriggerCooldownFrames) == false)
        {
            return;
        }

        // The 240 cooldown is set before the roll, so a failed roll also blocks further dodge
        // attempts until it completes.
        SlideDodgeTriggerCooldownFrames = 240;

        int result = MathUtils.Random(frame, 0, 100);
        if (result > DodgeChance) return;

        // SendInputs then holds Slide for framesDuration, counting it down.
        SlideDodgeFrames = framesDuration;
    }

    public void ClearSlidingDodge()
    {
        // Zeroes both the active slide and its cooldown, ending the dodge and the wait between
        // triggers together.
        SlideDodgeFrames = 0;
        SlideDodgeTriggerCooldownFrames = 0;
    }

    public void JumpingDodge(Frame frame, Boolean active)
    {
	    if (active == false)
	    {
		    JumpDodge = false;
		    return;
	    }

	    int result = MathUtils.Random(frame, 0, 100);
	    // A failed roll returns without changing JumpDodge, so an already active jump dodge stays
	    // on.
	    if (result > DodgeChance)
	    {
		    return;
	    }

        JumpDodge = true;
    }

    public Boolean EquipmentLogic(Frame frame, Int32 Equipment)
    {
        // An ID of 0 is treated as no equipped item.
        if (Equipment == 0)
        {
            return false;
        }

        var pickupItemUsageData = frame.SimulationConfig.GetPickupItemUsageData(frame, Equipment);

		if (EntityUtils.TryGetTransform(frame, Entity, out Transform2D* myTransform))
        {
			var npcSettingsData = frame.SimulationConfig.GetNPCSettingsData(frame);

            // The NPC-specific usage rule is found by matching the item ID's hash; items without a
            // rule are never used.
            var item_use = npcSettingsData.ItemUsageData.Find(x => x.ID.Hash == Equipment);

            if (item_use == null)
            {
                return false;
            }

            if (FrameCountUtils.IsFrameCountDownComplete(UseCooldown))
            {
                // The cooldown is reloaded before any target is checked, so even when no target
                // qualifies, the next check waits a full UseCooldownFrame.
                UseCooldown = item_use.UseCooldownFrame;
            }

            else
            {
                UseCooldown = FrameCountUtils.UpdateFrameCountdown(frame, UseCooldown);

                return false;
            }

            var layerMask = PhysicsUtils.GetDefaultLayerMask(frame);
            var allCharacters = CharacterUtils.GetAllPlayableCharacters(frame);

            for (int i = 0; i < allCharacters.Count; i++)
            {
	            var otherCharacter = allCharacters[i];


                // Only living characters with a transform are considered, and the NPC itself is
                // skipped.
                if (EntityUtils.TryGetSpeedRunnersCharacter(frame, otherCharacter, out var speedRunnersCharacter) &&
                    EntityUtils.TryGetTransform(frame, otherCharacter, out Transform2D* otherTransform) &&
                    speedRunnersCharacter->Alive)
	            {
		            if (Entity == otherCharacter)
		            {
			            continue;
		            }

		            //Target direction
		            bool isInFront = true;

		            if (RunningDirection == RunningDirection.Right && myTransform->Position.X < otherTransform->Position.X)
		            {
			            isInFront = false;
		            }
		            else if (RunningDirection == RunningDirection.Left && myTransform->Position.X > otherTransform->Position.X)
		            {
			            isInFront = false;
		            }

		            //Complex linecasts
		            if (item_use.NeedsLineOfSight)
		            {
			            // With line of sight required, a target counts only when the linecast from
			            // the NPC to it reports a hit.
			            var hit = PhysicsSystem.ComplexLinecast(frame, Entity,
				            myTransform->Position, otherTransform->Position,
				            otherTransform->Position, layerMask, false, null, null);

			            if (hit.Hit.HasValue == false)
			            {
				            continue;
			            }
		            }

		            if (item_use.NeedsSpaceToFire)
		            {
			            // Free space is tested upward, right and left by SpaceAmount; a hit in any
			            // of the three rejects this target.
			            var verticalEndPosition = new FPVector2(myTransform->Position.X,
				            myTransform->Position.Y + item_use.SpaceAmount);
			            var hit = PhysicsSystem.ComplexLinecast(frame, Entity, myTransform->Position,
				            verticalEndPosition, verticalEndPosition, layerMask, false, null, null);

			            if (hit.Hit.HasValue)
			            {
				            continue;
			            }

			            var rightEndPosition = new FPVector2(myTransform->Position.X + item_use.SpaceAmount,
				            myTransform->Position.Y);
			            hit = PhysicsSystem.ComplexLinecast(frame, Entity, myTransform->Position,
				            rightEndPosition, rightEndPosition, layerMask, false, null, null);

			            if (hit.Hit.HasValue)
			            {
				            continue;
			            }

			            var leftEndPosition = new FPVector2(myTransform->Position.X - item_use.SpaceAmount,
				            myTransform->Position.Y);
			            hit = PhysicsSystem.ComplexLinecast(frame, Entity, myTransform->Position,
				            leftEndPosition, leftEndPosition, layerMask, false, null, null);
			            if (hit.Hit.HasValue)
			            {
				            continue;
			            }
		            }

		            //Distances
		            var distanceX = FPMath.Abs(myTransform->Position.X - otherTransform->Position.X);
		            var distanceY = FPMath.Abs(myTransform->Position.Y - otherTransform->Position.Y);
		            var distance =
			            FPVector2.Distance(myTransform->Position, otherTransform->Position);

		            // A bound of -1 disables that check. For example, with MinXUseDistance 2 and
		            // MaxXUseDistance 10, a target 12 units away on X is skipped.
		            if (item_use.MinGeneralDistance != -1 && distance < item_use.MinGeneralDistance)
		            {
			            continue;
		            }

		            if (item_use.MaxGeneralDistance != -1 && distance > item_use.MaxGeneralDistance)
		            {
			            continue;
		            }

		            if (item_use.MinXUseDistance != -1 && distanceX < item_use.MinXUseDistance)
		            {
			            continue;
		            }

		            if (item_use.MaxXUseDistance != -1 && distanceX > item_use.MaxXUseDistance)
		            {
			            continue;
		            }

		            if (item_use.MinYUseDistance != -1 && distanceY < item_use.MinYUseDistance)
		            {
			            continue;
		            }

		            if (item_use.MaxYUseDistance != -1 && distanceY > item_use.MaxYUseDistance)
		            {
			            continue;
		            }

		            // Front requires isInFront to be false, meaning the target is ahead in the
		            // running direction. Back requires it to be true.
		            if (item_use.TargetDirectionUse == TargetDirection.Front && isInFront)
		            {
			            continue;
		            }

		            if (item_use.TargetDirectionUse == TargetDirection.Back && isInFront == false)
		            {
			            continue;
		            }

		            // For this item, the first use records the NPC's position as ItemPosition and
		            // fires.
		            if (item_use.ID == "RemoteBomb")
		            {
						if (ItemUses == 0)
						{
							ItemPosition = myTransform->Position;
							ItemUses++;
						}
						else
						{
							var distanceCheck = FPVector2.Distance(ItemPosition, otherTransform->Position);
							var distanceCheck2 = FPVector2.Distance(ItemPosition, myTransform->Position);

							// For example, with ItemPosition at (0,0), a target at (1,0) is under
							// 3 units away and causes a fire. The NPC standing at (20,0), more
							// than 16 units away, also causes a fire and resets the counter.
							if (distanceCheck >= 3 && distanceCheck2 <= 16)
							{
								continue;
							}

							ItemUses = 0;
						}
		            }

		            // Returns at the first target that passes every check; later characters are
		            // not examined.
		            return true;
	            }
            }
        }

        return false;
    }

    public void Reset(Frame frame)
    {
        JumpDodge = false;
        SlideDodgeFrames = 0;
        SlideDodgeTriggerCooldownFrames = 0;
        ChangeDirectionDelay = 0;

        // Pending direction changes are cancelled by matching DelayDirection to the current
        // direction. TemporaryDirection, UseCooldown, TackleRunningCooldown and ItemUses are left
        // as they are.
        DelayDirection = RunningDirection;

        if (frame.TryResolveList(ActionData, out var actionDataList))
        {
            for (int i = 0; i < actionDataList.Count; i++)
            {
                var actionData = actionDataList.GetPointer(i);

                // Queued actions stay in the list but are stopped, with their delay, duration and
                // override cleared.
                actionData->FrameDelay = 0;
                actionData->Frames = 0;
                actionData->Overriden = false;
            }
        }
    }

    /// <summary>
    /// The new direction is applied by SendInputs once the delay completes.
    /// </summary>
    public void ToggleDirection(RunningDirection direction, Int32 delay)
    {
        DelayDirection = direction;
        ChangeDirectionDelay = delay;
    }

    public void StartAction(Frame frame, Int32 numberFrames, InputFlag action, VolumeMode volumeMode, Int32 delay)
    {
	    if (frame.TryResolveList(ActionData, out var actionDataList))
        {
			for (int i = 0; i < actionDataList.Count; i++)
	        {
		        var actionData = actionDataList.GetPointer(i);

		        if (actionData->Flag == action)
		        {
			        // In Replace mode, a matching action that is still running is marked
			        // overridden, so its input is wiped for one frame when processed.
			        if (volumeMode == VolumeMode.Replace && actionData->Frames != 0)
			        {
				        actionData->Overriden = true;
			        }
			        else
			        {
				        actionData->Overriden = false;
			        }

			        // Frames are added, not set: a Slide entry at 2 frames given 3 more reaches 5.
			        // The delay is overwritten.
			        actionData->Frames += numberFrames;
			        actionData->FrameDelay = delay;
		        }
		        else if (volumeMode == VolumeMode.Replace)
			    {
                    // In Replace mode, every other action in the list is stopped.
                    actionData->Frames = 0;
			    }
	        }
        }
    }

  }
    #pragma warning restore 1591
}
