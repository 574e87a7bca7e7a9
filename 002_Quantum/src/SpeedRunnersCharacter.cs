/*
 * Holds the per-character gameplay logic for a deterministic Quantum simulation: numeric access to
 * state by variable key, per-frame timers, jump integration, trips, boost, items, drill
 * invincibility and golden hook release. Update is the per-frame driver: while the character is
 * alive it steps each running countdown, derives super speed from velocity or boost, and changes a
 * tint on the frames intangibility switches. GetValue and SetValue pass all state as FP, so flags
 * read as 1 or 0 and int fields are truncated on write. The item methods share EquipedItemID,
 * ItemUses and ItemUseCooldownFrames, and most changes raise a frame event.
 */
using Photon.Deterministic;

namespace Quantum
{
	public unsafe partial struct SpeedRunnersCharacter
	{
		/// <summary>
		/// Frozen means the FreezeFrames countdown is still running; Update ticks it down, and
		/// OnTrip uses this test to pick the lighter speed cut.
		/// </summary>
		internal bool IsFrozen(Frame frame)
		{
			return !FreezeFrames.IsFrameCountDownComplete();
		}

		/// <summary>
		/// Reads a field as FP by enum key: QBoolean flags become 1 or 0, ints widen to FP, and
		/// vector fields are split into separate X and Y keys. Keys without a case return 0.
		/// </summary>
		internal FP GetValue(Frame frame, SpeedRunnersCharacterVariable variable)
		{
			switch (variable)
			{
				case SpeedRunnersCharacterVariable.Alive: return Alive ? 1 : 0;
				case SpeedRunnersCharacterVariable.HookHitPointX: return HookHitPoint.X;
				case SpeedRunnersCharacterVariable.HookHitPointY: return HookHitPoint.Y;
				case SpeedRunnersCharacterVariable.HookHitDistance: return HookHitDistance;
				case SpeedRunnersCharacterVariable.EquipedItemID: return EquipedItemID;
				case SpeedRunnersCharacterVariable.ItemUses: return ItemUses;
				case SpeedRunnersCharacterVariable.Boost: return Boost;
				case SpeedRunnersCharacterVariable.IsBoostActive: return IsBoostActive ? 1 : 0;
				case SpeedRunnersCharacterVariable.IsSliding: return IsSliding ? 1 : 0;
				case SpeedRunnersCharacterVariable.InviciDrillFrames: return InviciDrillFrames;
				case SpeedRunnersCharacterVariable.FreezeFrames: return FreezeFrames;
				case SpeedRunnersCharacterVariable.HookCooldownFrames: return HookCooldownFrames;
				case SpeedRunnersCharacterVariable.SlideCooldownFrames: return SlideCooldownFrames;
				case SpeedRunnersCharacterVariable.IsJumping: return IsJumping ? 1 : 0;
				case SpeedRunnersCharacterVariable.JumpPower: return JumpPower;
				case SpeedRunnersCharacterVariable.IgnoreSlideMinVelocity: return IgnoreSlideMinVelocity ? 1 : 0;
				case SpeedRunnersCharacterVariable.Rank: return Rank;
				case SpeedRunnersCharacterVariable.TriggeredInstantJump: return TriggeredInstantJump ? 1 : 0;
				case SpeedRunnersCharacterVariable.ItemPowerCharged: return ItemPowerCharged;
				case SpeedRunnersCharacterVariable.ItemPowerIncrease: return ItemPowerIncrease;
				case SpeedRunnersCharacterVariable.PulledByHook: return PulledByHook ? 1 : 0;
				case SpeedRunnersCharacterVariable.LastItemUsed: return LastItemUsed;
				// IsItemUseActive has no stored flag; it reads 1 while the ItemUseActiveFrames
				// countdown is still running.
				case SpeedRunnersCharacterVariable.IsItemUseActive: return ItemUseActiveFrames.IsFrameCountDownComplete() == false ? 1 : 0;
				case SpeedRunnersCharacterVariable.FacingDirectionOnItemUse: return FacingDirectionOnItemUse;
				case SpeedRunnersCharacterVariable.LastValidDirectionForItemX: return LastValidDirectionForItem.X;
				case SpeedRunnersCharacterVariable.LastValidDirectionForItemY: return LastValidDirectionForItem.Y;
			}
			return 0;
		}

		/// <summary>
		/// Writes a field from an FP by enum key. Flags take value.ToBoolean() and int fields are
		/// cast, dropping any fraction, so 2.7 stores 2. Keys without a case, including
		/// IsItemUseActive, LastItemUsed and the LastValidDirectionForItem keys, are ignored.
		/// </summary>
		internal void SetValue(Frame frame, SpeedRunnersCharacterVariable variable, FP value)
		{
			switch (variable)
			{
				case SpeedRunnersCharacterVariable.Alive: Alive = value.ToBoolean(); break;
				case SpeedRunnersCharacterVariable.HookHitPointX: HookHitPoint.X = value; break;
				case SpeedRunnersCharacterVariable.HookHitPointY: HookHitPoint.Y = value; break;
				case SpeedRunnersCharacterVariable.HookHitDistance: HookHitDistance = value; break;
				// The item slot is routed through EquipItem with force set, so the write replaces
				// any held item, resets uses and charge, and raises the pickup event rather than
				// only storing the ID.
				case SpeedRunnersCharacterVariable.EquipedItemID: EquipItem(frame, (int)value, true); break;
				case SpeedRunnersCharacterVariable.ItemUses: ItemUses = (int)value; break;
				case SpeedRunnersCharacterVariable.Boost: Boost = value; break;
				case SpeedRunnersCharacterVariable.IsBoostActive: IsBoostActive = value.ToBoolean(); break;
				case SpeedRunnersCharacterVariable.IsSliding: IsSliding = value.ToBoolean(); break;
				case SpeedRunnersCharacterVariable.InviciDrillFrames: InviciDrillFrames = value; break;
				case SpeedRunnersCharacterVariable.FreezeFrames: FreezeFrames = value; break;
				case SpeedRunnersCharacterVariable.HookCooldownFrames: HookCooldownFrames = value; break;
				case SpeedRunnersCharacterVariable.SlideCooldownFrames: SlideCooldownFrames = value; break;
				case SpeedRunnersCharacterVariable.IsJumping: IsJumping = value.ToBoolean(); break;
				case SpeedRunnersCharacterVariable.JumpPower: JumpPower = value; break;
				case SpeedRunnersCharacterVariable.IgnoreSlideMinVelocity: IgnoreSlideMinVelocity = value.ToBoolean(); break;
				case SpeedRunnersCharacterVariable.Rank: Rank = (int)value; break;
				case SpeedRunnersCharacterVariable.TriggeredInstantJump: TriggeredInstantJump = value.ToBoolean(); break;
				case SpeedRunnersCharacterVariable.ItemPowerCharged: ItemPowerCharged = value; break;
				case SpeedRunnersCharacterVariable.ItemPowerIncrease: ItemPowerIncrease = value; break;
				case SpeedRunnersCharacterVariable.PulledByHook: PulledByHook = value.ToBoolean(); break;
				// Only the sign of the value is stored: 0.3 stores 1 and -5 stores -1.
				case SpeedRunnersCharacterVariable.FacingDirectionOnItemUse: FacingDirectionOnItemUse = FPMath.SignInt(value); break;
			}
		}

		/// <summary>
		/// While alive, this steps every running countdown, recomputes super speed, tracks backward
		/// running and blastzone time, refreshes the item aim direction and watches intangibility.
		/// While dead, it only adds to TimeSinceDeath, so all countdowns pause until Alive is set
		/// again.
		/// </summary>
		internal void Update(Frame frame, SpeedRunnersSettingsData speedRunnersSettingsData)
		{
			FP deltaTime = GameTimeManager.DeltaTime(frame);

			if (Alive)
			{
				bool keepSuperSpeed = false;
				EntityUtils.TryGetCombat(frame, Entity, out Combat* combat);

				// Drill invincibility ends on the frame its countdown completes, which clears
				// invincibility and stops its VFX. While frames remain, keepSuperSpeed forces
				// super speed on below, even at low velocity.
				if (!InviciDrillFrames.IsFrameCountDownComplete())
				{
					InviciDrillFrames = FrameCountUtils.UpdateFrameCountdown(frame, InviciDrillFrames);
						
					if (InviciDrillFrames.IsFrameCountDownComplete())
					{
						StopInviciDrill(frame);
					}
					else
					{
						keepSuperSpeed = true;
					}
				}

				// Each timer is stepped only while it is not complete; finished timers are left
				// untouched.
				if (!HookCooldownFrames.IsFrameCountDownComplete())
				{
					HookCooldownFrames = FrameCountUtils.UpdateFrameCountdown(frame, HookCooldownFrames);
				}

				if (!SlideCooldownFrames.IsFrameCountDownComplete())
				{
					SlideCooldownFrames = FrameCountUtils.UpdateFrameCountdown(frame, SlideCooldownFrames);
				}

				if (!FreezeFrames.IsFrameCountDownComplete())
				{
					FreezeFrames = FrameCountUtils.UpdateFrameCountdown(frame, FreezeFrames);
				}

				if (!BoostCountdownFrames.IsFrameCountDownComplete())
				{
					BoostCountdownFrames = FrameCountUtils.UpdateFrameCountdown(frame, BoostCountdownFrames);
				}

				if (!WallHangCountdownFrames.IsFrameCountDownComplete())
				{
					WallHangCountdownFrames = FrameCountUtils.UpdateFrameCountdown(frame, WallHangCountdownFrames);
				}

				if (!WallSlideCooldownFrames.IsFrameCountDownComplete())
				{
					WallSlideCooldownFrames = FrameCountUtils.UpdateFrameCountdown(frame, WallSlideCooldownFrames);
				}

				if (!ItemUseActiveFrames.IsFrameCountDownComplete())
				{
					ItemUseActiveFrames = FrameCountUtils.UpdateFrameCountdown(frame, ItemUseActiveFrames);
				}

				if (!SlopeSurfNotificationCooldown.IsFrameCountDownComplete())
				{
					SlopeSurfNotificationCooldown = FrameCountUtils.UpdateFrameCountdown(frame, SlopeSurfNotificationCooldown);
				}

				if (!ItemUseCooldownFrames.IsFrameCountDownComplete())
				{
					ItemUseCooldownFrames = FrameCountUtils.UpdateFrameCountdown(frame, ItemUseCooldownFrames);
				}

				if (!CaterpillarWindowFrames.IsFrameCountDownComplete())
				{
					CaterpillarWindowFrames = FrameCountUtils.UpdateFrameCountdown(frame, CaterpillarWindowFrames);
				}

				// During a super boost, hit stun is cleared every frame and
				// SuperBoostCountdownFrames is held. That countdown only runs once IsInSuperBoost
				// is cleared.
				if (IsInSuperBoost)
				{
					combat->HitStunFrames = 0;
				}
				else if (!SuperBoostCountdownFrames.IsFrameCountDownComplete())
				{
					SuperBoostCountdownFrames = FrameCountUtils.UpdateFrameCountdown(frame, SuperBoostCountdownFrames);
				}

				if (EntityUtils.TryGetPhysicsBody(frame, Entity, out PhysicsBody* physicsBody))
				{
					FPVector2 totalVelocity = physicsBody->GetTotalVelocity(frame);

					// Super speed holds in three cases: SR1 physics is on, no hook is pulling the
					// character and horizontal speed is at least VelocityForSuperSpeed; boost is
					// active; or drill frames remain.
					if (((UsingSR1Physics && !PulledByHook && FPMath.Abs(totalVelocity.X) >= speedRunnersSettingsData.VelocityForSuperSpeed) || IsBoostActive) || keepSuperSpeed)
					{
						// The super speed stat and event fire only on the transition into super
						// speed. They are skipped when the entry comes from an active boost or a
						// super boost.
						if (!HasSuperSpeed && !IsInSuperBoost && !IsBoostActive)
						{
							if (EntityUtils.TryGetPlayerStats(frame, Entity, out PlayerStats* playerStats))
							{
								playerStats->SuperSpeedEvent(frame);
							}

							GeneralCharacterEvents.OnEnterSuperSpeed(frame, Entity);
						}

						HasSuperSpeed = true;
					}
					else
					{
						HasSuperSpeed = false;
					}

					// RunningBackwardsTime grows by deltaTime while the character is flagged and
					// moving, and otherwise decays at twice that rate, floored at 0. After 3 units
					// backward, it takes 0.5 units to fall back to the threshold of 2 used by
					// CheckIfRunningBackwards.
					if (IsRunningBackwards && physicsBody->GetTotalVelocity(frame).SqrMagnitude > 0)
					{
						RunningBackwardsTime += deltaTime;
					}
					else
					{
						RunningBackwardsTime = FPMath.Max(0, RunningBackwardsTime - 2 * deltaTime);
					}

					// Counts consecutive frames spent in the blastzone; leaving it resets the
					// count to 0.
					if (physicsBody->InBlastzone)
					{
						FramesInBlastzone = FrameCountUtils.UpdateFrameCounter(frame, FramesInBlastzone);
					}
					else
					{
						FramesInBlastzone = 0;
					}
				}

				// Seeds the aim direction from the facing direction while it is still the zero
				// vector, so item use has a direction before any stick input.
				if (LastValidDirectionForItem == FPVector2.Zero && EntityUtils.TryGetGameEntity(frame, Entity, out GameEntity* gameEntity))
				{
					LastValidDirectionForItem.X = gameEntity->FacingDirection;
				}

				if (EntityUtils.TryGetInputBuffer(frame, Entity, out InputBuffer* inputBuffer))
				{
					// Each stick axis is reduced to its sign, so the stored direction is a grid
					// direction such as (1,-1) for down-right. A neutral stick keeps the previous
					// direction.
					FPVector2 currentMoveDirection = new FPVector2(FPMath.SignZero(inputBuffer->CurrentLeftStickX), FPMath.SignZero(inputBuffer->CurrentLeftStickY));

					if (currentMoveDirection != FPVector2.Zero)
					{
						LastValidDirectionForItem = currentMoveDirection;
					}
				}

				// Comparing against last frame's value makes the tint change only on the frame
				// intangibility turns on or off.
				bool lastIntangibility = LastIntangibility;
				LastIntangibility = combat->HasIntangibility();

				if (lastIntangibility != LastIntangibility)
				{
					if (LastIntangibility)
					{
						if (EntityUtils.TryGetGameEntity(frame, Entity, out GameEntity* entity))
						{
							entity->ActiveOverallTint = new HashString("Intangibility").Hash;
						}
					}
					else
					{
						if (EntityUtils.TryGetGameEntity(frame, Entity, out GameEntity* entity))
						{
							// The tint is cleared only if it is still the intangibility tint, so a
							// different tint applied in the meantime is kept.
							if (entity->ActiveOverallTint == new HashString("Intangibility").Hash)
							{
								entity->ActiveOverallTint = 0;
							}
						}
					}
				}
			}
			else
			{
				TimeSinceDeath += deltaTime;
			}
		}

		/// <summary>
		/// Applies the jump for the current jump frame; frames past JumpDuration do nothing. The
		/// power combines a flat part that shrinks linearly to 0 at JumpFrames with a ramp part,
		/// and the result can only raise vertical velocity.
		/// </summary>
		internal void IntegrateJumping(Frame frame, SpeedRunnersSettingsData speedRunnersSettingsData, CachedEntityData targetEntityData)
		{
			int currentFrame = CurrentJumpFrames.RoundFrame();

			if (currentFrame > JumpDuration)
			{
				return;
			}

			FP fixedDeltaTime = MathUtils.FrameToSeconds;
			FP total = FPMath.Min(JumpDuration * fixedDeltaTime, currentFrame * fixedDeltaTime);
			// With JumpFrames 10, JumpDuration 10, frame 5 and frame time f: total is 5f, base
			// power 1 and flat power 0.5. That gives a flat part of 2.5f, a ramp part of
			// 5f*(1-0.5)/2 = 1.25f and a totalPower of 3.75f.
			FP baseJumpPower = speedRunnersSettingsData.JumpFrames * fixedDeltaTime / (JumpDuration * fixedDeltaTime);
			FP flatPower = FPMath.Max(0, speedRunnersSettingsData.JumpFrames * fixedDeltaTime - currentFrame * fixedDeltaTime) / (speedRunnersSettingsData.JumpFrames * fixedDeltaTime);
			FP totalFlatPower = total * flatPower;
			FP inRampPower = total * (baseJumpPower - flatPower) / 2;
			FP totalPower = totalFlatPower + inRampPower;

			// JumpVelocity is stored even when the checks below leave the body's velocity
			// unchanged.
			JumpVelocity = JumpVelocityBonus + JumpDirection * JumpPower * totalPower;

			FPVector2 currentVelocity = targetEntityData.PhysicsBody->GlobalVelocity;

			// The jump is applied only when its vertical velocity is above the body's current
			// vertical velocity.
			if (JumpVelocity.Y > currentVelocity.Y)
			{
				// Here the body is falling faster than the jump rises, so its speed is kept but
				// redirected toward the jump's vertical component. Speed above MaxBoostVelocity is
				// averaged with the cap, so 30 against a cap of 20 becomes 25.
				if (FPMath.Abs(currentVelocity.Y) > FPMath.Abs(JumpVelocity.Y))
				{
					FPVector2 newDirection = new FPVector2(currentVelocity.X, JumpVelocity.Y).Normalized;
					FP currentSpeed = currentVelocity.Magnitude;

					if (currentSpeed > speedRunnersSettingsData.MaxBoostVelocity)
					{
						currentSpeed = (currentSpeed + speedRunnersSettingsData.MaxBoostVelocity) * FP._0_50;
					}

					targetEntityData.PhysicsBody->SetVelocity(frame, newDirection * currentSpeed);
				}
				else
				{
					// Otherwise only Y velocity is replaced; horizontal speed is untouched.
					targetEntityData.PhysicsBody->SetVelocityY(frame, JumpVelocity.Y);
				}
			}
		}

		/// <summary>
		/// Acts on the character in targetEntityData, not on this instance. Invincible targets and
		/// entities without a character component are ignored. Otherwise the target gets
		/// ObstacleCooldownTime invincibility frames, loses horizontal speed and takes the Y
		/// velocity of whoever last hit it.
		/// </summary>
		internal void OnTrip(Frame frame, CachedEntityData targetEntityData)
		{
			if (targetEntityData.Combat->HasInvincibility())
			{
				return;
			}

			if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, targetEntityData.Entity, out SpeedRunnersCharacter* targetSpeedRunnersCharacter))
			{
				return;
			}

			SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
			targetEntityData.Combat->InvincibilityFrames = speedRunnersSettingsData.ObstacleCooldownTime;

			FPVector2 hitVelocity = FPVector2.Zero;
			// If the last hit's instigator has no physics body, hitVelocity stays zero and the
			// target's Y velocity is set to 0.
			if (EntityUtils.TryGetPhysicsBody(frame, targetEntityData.Combat->LastReceivedHit.Instigator, out PhysicsBody* instigatorPhysicsBody))
			{
				hitVelocity = instigatorPhysicsBody->GetTotalVelocity(frame);
			}

			// A frozen target keeps 60 percent of its X velocity instead of taking the cut below.
			if (targetSpeedRunnersCharacter->IsFrozen(frame))
			{
				targetEntityData.PhysicsBody->MultiplyVelocityX(frame, FP._0_50 + FP._0_10);
				targetEntityData.PhysicsBody->SetVelocityY(frame, hitVelocity.Y);
				return;
			}

			FPVector2 currentVelocity = targetEntityData.PhysicsBody->GetTotalVelocity(frame);

			int direction = (int)FPMath.Sign(currentVelocity.X);
			// Keeps the larger of 20 percent of horizontal speed and the speed above
			// MaxRunVelocity, with the original sign. At -30 with a cap of 10 it becomes -20, at
			// 10 it becomes 2, and at 0 it stays 0.
			FP newVelocity = direction * FPMath.Max(FPMath.Abs(currentVelocity.X) * FP._0_20, FPMath.Abs(currentVelocity.X) - speedRunnersSettingsData.MaxRunVelocity);

			targetEntityData.PhysicsBody->SetVelocity(frame, new FPVector2(newVelocity, hitVelocity.Y));
		}

		/// <summary>
		/// Stores boost without clamping, unlike AddBoost, and raises the boost update event.
		/// </summary>
		internal void SetBoost(Frame frame, FP boost)
		{
			Boost = boost;

			frame.Events.CharacterBoostUpdated(Entity, Boost);
		}

		/// <summary>
		/// Adds boost, clamps the sum to MinBoost..MaxBoost, and pins it to MaxBoost when boost is
		/// infinite; without settings data the sum is kept unclamped. The event reports the final
		/// value.
		/// </summary>
		internal void AddBoost(Frame frame, FP boostToAdd)
		{
			Boost += boostToAdd;
			SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

			if (speedRunnersSettingsData != null)
			{
				Boost = FPMath.Clamp(Boost, speedRunnersSettingsData.MinBoost, speedRunnersSettingsData.MaxBoost);

				if (HasInfiniteBoost)
				{
					Boost = speedRunnersSettingsData.MaxBoost;
				}
			}

			frame.Events.CharacterBoostUpdated(Entity, Boost);
		}

		/// <summary>
		/// Without force, the call is refused while any item is held; with force, it replaces the
		/// held item. Uses, charge and auto-use are reset, then reloaded from the item's usage
		/// data, falling back to OnButtonPress and zero charge speed when no data is found. Hash 0
		/// empties the slot but still raises the pickup event.
		/// </summary>
		internal void EquipItem(Frame frame, int itemHash, bool force = false)
		{
			if (!force)
			{
				if (EquipedItemID != 0)
				{
					return;
				}
			}

			ItemUses = 0;
			EquipedItemID = itemHash;
			ItemPowerCharged = 0;
			AutoUseItemOnFullCharge = false;

			if (EquipedItemID != 0)
			{
				GeneralCharacterEvents.OnGetItem(frame, Entity);

				SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

				// A fresh item cannot be used until this countdown finishes, since UseItem returns
				// while it runs.
				ItemUseCooldownFrames = speedRunnersSettingsData.ItemUseCooldownFramesOnPickup;
			}

			PickupItemUsageData pickupItemUsageData = frame.SimulationConfig.GetPickupItemUsageData(frame, EquipedItemID);

			if (pickupItemUsageData != null)
			{
				ItemUseMode = pickupItemUsageData.ButtonUseMode;
				ItemPowerIncrease = pickupItemUsageData.ChargePowerIncreaseSpeed;
				AutoUseItemOnFullCharge = pickupItemUsageData.AutoUseOnFullCharge;
			}
			else
			{
				ItemUseMode = ItemButtonUseMode.OnButtonPress;
				ItemPowerIncrease = 0;
			}

			frame.Events.OnPickupItem(Entity, itemHash, true, 0);
		}

		/// <summary>
		/// Clears the item ID and use count and raises the drop event; charge and use mode keep
		/// their values.
		/// </summary>
		internal void UnequipItem(Frame frame)
		{
			ItemUses = 0;
			EquipedItemID = 0;

			frame.Events.OnDropItem(Entity);
		}

		/// <summary>
		/// Does nothing while the use cooldown runs or the slot is empty. LastItemUsed is set
		/// before the usage data lookup, so it changes even when missing data clears the slot
		/// without any event.
		/// </summary>
		internal void UseItem(Frame frame)
		{
			if (!ItemUseCooldownFrames.IsFrameCountDownComplete())
			{
				return;
			}

			if (EquipedItemID == 0)
			{
				return;
			}

			LastItemUsed = EquipedItemID;

			PickupItemUsageData pickupItemUsageData = frame.SimulationConfig.GetPickupItemUsageData(frame, EquipedItemID);

			if (pickupItemUsageData == null)
			{
				EquipedItemID = 0;
				
				return;
			}

			pickupItemUsageData.Use(frame, Entity);

			ItemUses = ItemUses + 1;

			// With 3 Usages entries, the first two uses raise OnUseItem. The third either restarts
			// at 0 uses for infinite items, with no event, or drops the item, raising OnDropItem.
			if (ItemUses >= pickupItemUsageData.Usages.Length)
			{
				if (pickupItemUsageData.HasInfiniteUses)
				{
					ItemUses = 0;
				}
				else
				{
					UnequipItem(frame);
				}
			}
			else
			{
				frame.Events.OnUseItem(Entity, EquipedItemID, ItemUses);
			}
		}

		/// <summary>
		/// Update counts these frames down and calls StopInviciDrill when they run out.
		/// Invincibility is set only if the entity has a combat component, but the VFX plays
		/// regardless.
		/// </summary>
		internal void StartInvinciDrill(Frame frame, FP invicidrillFramesDuration)
		{
			InviciDrillFrames = invicidrillFramesDuration;
			if (EntityUtils.TryGetCombat(frame, Entity, out Combat* Combat))
			{
				Combat->IsInvincible = true;
			}

			SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
			
			frame.Events.PlayVFX(speedRunnersSettingsData.InviciDrillActiveVFX_ID.Hash, Entity, default(VFXPlayAttributes));
		}

		/// <summary>
		/// Zeroes the drill countdown, clears combat invincibility if a combat component exists,
		/// and stops the drill VFX along with its particles.
		/// </summary>
		internal void StopInviciDrill(Frame frame)
		{
			InviciDrillFrames = 0;

			if (EntityUtils.TryGetCombat(frame, Entity, out Combat* Combat))
			{
				Combat->IsInvincible = false;
			}
			
			SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);

			frame.Events.StopVFX(speedRunnersSettingsData.InviciDrillActiveVFX_ID.Hash, Entity.Index, new VFXStopAttributes
			{
				StopParticles = true
			});
		}

		/// <summary>
		/// Destroys every golden hook whose original owner is this character; hooks not currently
		/// hooked are skipped unless forceRelease is set. The hooked target's PulledByHook is
		/// cleared before the hook entity is destroyed.
		/// </summary>
		internal void ReleaseGoldenHook(Frame frame, bool forceRelease = false)
		{
			var hooks = frame.Filter<GameEntity, GoldenHook>();

			while (hooks.NextUnsafe(out EntityRef entityRef, out GameEntity* gameEntity, out GoldenHook* goldenHook))
			{
				if (gameEntity->OriginalOwner == Entity)
				{
					if (!forceRelease)
					{
						if (!goldenHook->Hooked)
						{
							continue;
						}
					}

					if (EntityUtils.TryGetSpeedRunnersCharacter(frame, goldenHook->TargetEntity, out SpeedRunnersCharacter* speedRunnersCharacter))
					{
						speedRunnersCharacter->PulledByHook = false;
					}

					EntityUtils.DestroyEntity(frame, entityRef);
				}
			}
		}

		/// <summary>
		/// Maps the eight-way SuperBoostDirection to a unit vector; a diagonal such as UpRight is
		/// (1,1) normalized, about 0.707 on each axis. Values outside the eight cases leave the
		/// zero vector.
		/// </summary>
		internal FPVector2 GetSuperBoostDirectionVector()
		{
			FPVector2 directionVector = FPVector2.Zero;

			switch (SuperBoostDirection)
			{
				case SuperBoostDirection.Up:
					directionVector = new FPVector2(0, 1);
					break;

				case SuperBoostDirection.UpRight:
					directionVector = new FPVector2(1, 1);
					break;

				case SuperBoostDirection.Right:
					directionVector = new FPVector2(1, 0);
					break;

				case SuperBoostDirection.DownRight:
					directionVector = new FPVector2(1, -1);
					break;

				case SuperBoostDirection.Down:
					directionVector = new FPVector2(0, -1);
					break;

				case SuperBoostDirection.DownLeft:
					directionVector = new FPVector2(-1, -1);
					break;

				case SuperBoostDirection.Left:
					directionVector = new FPVector2(-1, 0);
					break;

				case SuperBoostDirection.UpLeft:
					directionVector = new FPVector2(-1, 1);
					break;
			}

			return directionVector.Normalized;
		}

		/// <summary>
		/// True once RunningBackwardsTime exceeds 2; exactly 2 still counts as not running
		/// backwards.
		/// </summary>
		public bool CheckIfRunningBackwards()
		{
			if (RunningBackwardsTime > FP._2)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Flags running backwards when the new distance to the finish is larger than the stored
		/// one; an equal distance counts as forward. The stored distance is replaced afterwards, so
		/// each call compares against the previous call.
		/// </summary>
		public void SetDistanceToFinish(FP distance)
		{
			if (distance > DistanceToFinish)
			{
				IsRunningBackwards = true;
			}
			else
			{
				IsRunningBackwards = false;
			}

			DistanceToFinish = distance;
		}
	}
}
