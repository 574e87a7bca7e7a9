/*
 * Turns buffered button and stick input into character state-machine actions. OnEvaluateDefault
 * checks hook, then jump, then slide, and stops at the first that fires, so hook beats jump and
 * jump beats slide on the same frame. OnEvaluateEntityThrow checks up, down, back and forward
 * flicks in the same way. Each check tests its InputTransition, the character's state and the
 * buffer, then passes the configured action to EvaluateInputAction. That method either changes
 * state with an animator blend or executes a group. A facing of -1 sets invertX for the direction
 * checks.
 */
namespace Quantum {
	using Photon.Deterministic;

	[System.Serializable]
	public class InputUtils {

		/// <summary>
		/// Fires when Jump was pressed within JumpBufferFrames. An airborne character that is
		/// sliding or has TriggeredInstantJump set cannot jump. Airborne is read from the body's
		/// own Grounded flag, not from the grounded argument.
		/// </summary>
		private static unsafe bool CheckJump(Frame frame, EntityRef entity, GameplayInputSettingsData gameplayInputSettingsData, SpeedRunnersSettingsData speedRunnersSettingsData, InputTransition inputTransition, InputBuffer* inputBuffer, bool grounded, bool invertX) {
			if (!EntityUtils.TryGetPhysicsBody(frame, entity, out PhysicsBody* physicsBody)) {
				return false;
			}

			if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out SpeedRunnersCharacter* sr_character)) {
				return false;
			}

			// A transition whose Action is None disables the check.
			if (inputTransition.Action != InputAction.None) {
				if (!physicsBody->Grounded) {
					// > Not Grounded
					if (sr_character->IsSliding || sr_character->TriggeredInstantJump) {
						// > Sliding
						// > I can't jumped if I can't jump (Slide to Jump)
						return false;
					}
				}

				if (inputBuffer->WasButtonJustPressed(InputFlag.Jump, out _, -1, gameplayInputSettingsData.GameSpecificButtonSettings.JumpBufferFrames)) {
					EvaluateInputAction(frame, entity, inputTransition.Action, inputTransition.GroupToExecute, inputTransition.TargetState);
					return true;
				}
			}

			return false;
		}

		private static unsafe bool CheckHook(Frame frame, EntityRef entity, GameplayInputSettingsData gameplayInputSettingsData, SpeedRunnersSettingsData speedRunnersSettingsData, InputTransition inputTransition, InputBuffer* inputBuffer, bool grounded, bool invertX) {
			// Requires a configured transition, a SpeedRunnersCharacter and a finished
			// HookCooldownFrames countdown. A press within HookBufferFrames restarts the cooldown
			// before anything else happens.
			if (inputTransition.Action != InputAction.None && EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out SpeedRunnersCharacter* sr_character) && FrameCountUtils.IsFrameCountDownComplete(sr_character->HookCooldownFrames)) {
				if (inputBuffer->WasButtonJustPressed(InputFlag.GrappleHook, out _, -1, gameplayInputSettingsData.GameSpecificButtonSettings.HookBufferFrames)) {
					sr_character->HookCooldownFrames = speedRunnersSettingsData.HookCooldownFrames;

					if (sr_character->IsInWallSlide) {
						// > Wall Slide Behaviour
						if (EntityUtils.TryGetGameEntity(frame, entity, out GameEntity* gameEntity)) {
							if (EntityUtils.TryGetPhysicsBody(frame, entity, out PhysicsBody* physicsBody)) {
								// Pushes off at FacingDirection times 100/32, which is 3.125, on
								// X, with zero Y velocity.
								physicsBody->SetVelocityX(frame, gameEntity->FacingDirection * (FP._100 / 32));
								physicsBody->SetVelocityY(frame, 0);
							}

							// Facing flips unless the stick points along the current facing. With
							// facing 1, a stick of 0 or -0.5 flips it, while 0.7 keeps it.
							if ((inputBuffer->CurrentLeftStickX == 0) || (FPMath.SignZero(inputBuffer->CurrentLeftStickX) == -gameEntity->FacingDirection)) {
								gameEntity->InvertFacingDirection(frame, gameEntity);
							}
						}

						if (EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out SpeedRunnersCharacter* runnersCharacter)) {
							// Opens the caterpillar window only after a wall-slide hook.
							sr_character->CaterpillarWindowFrames = speedRunnersSettingsData.CaterpillarWindowFrames;
						}
					}

					// The hook action runs whether or not the character was wall sliding.
					EvaluateInputAction(frame, entity, inputTransition.Action, inputTransition.GroupToExecute, inputTransition.TargetState);
					return true;
				}
			}
			return false;
		}

		private static unsafe bool CheckSlide(Frame frame, EntityRef entity, GameplayInputSettingsData gameplayInputSettingsData, SpeedRunnersSettingsData speedRunnersSettingsData, InputTransition inputTransition, InputBuffer* inputBuffer, bool grounded, bool invertX) {
			if (!EntityUtils.TryGetPhysicsBody(frame, entity, out PhysicsBody* physicsBody)) {
				return false;
			}

			if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, entity, out SpeedRunnersCharacter* sr_character)) {
				return false;
			}

			if (inputTransition.Action != InputAction.None) {
				// IgnoreSlideMinVelocity bypasses the lock, cooldown and speed gates together.
				if (!sr_character->IgnoreSlideMinVelocity) {
					if (sr_character->SlideLocked || !FrameCountUtils.IsFrameCountDownComplete(sr_character->SlideCooldownFrames)) {
						return false;
					}

					// The total velocity's magnitude is compared against MinVelocityToSlide.
					if (FPMath.Abs(physicsBody->GetTotalVelocity(frame).Magnitude) < speedRunnersSettingsData.MinVelocityToSlide) {
                        return false;
					}
				}

				// Slide uses a held button, not a fresh press, so holding Slide fires as soon as
				// the gates above open. The cooldown restarts each time it fires.
				if (inputBuffer->IsButtonHold(InputFlag.Slide)) {
					sr_character->SlideCooldownFrames = speedRunnersSettingsData.SlideCooldownFrames;
					EvaluateInputAction(frame, entity, inputTransition.Action, inputTransition.GroupToExecute, inputTransition.TargetState);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The public entry points forward to private implementations.
		/// </summary>
		public static void EvaluateDefault(Frame frame, GameplayInputSettingsData gameplayInputSettingsData, InputCheck_Behaviour inputCheckData, EntityRef entity, bool grounded = true) {
			OnEvaluateDefault(frame, gameplayInputSettingsData, inputCheckData, entity, grounded);
		}

		public static unsafe void EvaluateEntityThrow(Frame frame, GameplayInputSettingsData gameplayInputSettingsData, DetectEntityThrow_Behaviour entityThrowBehaviour, EntityRef entity, Grab* grab, EntityRef grabbedEntity, bool grounded) {
			OnEvaluateEntityThrow(frame, gameplayInputSettingsData, entityThrowBehaviour, entity, grab, grabbedEntity, grounded);
		}

		private static unsafe void OnEvaluateDefault(Frame frame, GameplayInputSettingsData gameplayInputSettingsData, InputCheck_Behaviour inputCheckData, EntityRef entity, bool grounded = true) {
			if (!EntityUtils.TryGetGameEntity(frame, entity, out GameEntity* gameEntity)) {
				return;
			}

			if (!EntityUtils.TryGetInputBuffer(frame, entity, out InputBuffer* inputBuffer)) {
				return;
			}

			// A character without resolvable PlayerSettings gets no input evaluation.
			if (!PlayerUtils.TryGetPlayerSettings(frame, entity, out PlayerSettings playerSettings)) {
				return;
			}

			SpeedRunnersSettingsData speedRunnersSettingsData = frame.SimulationConfig.GetSpeedRunnersSettingsData(frame);
			if (speedRunnersSettingsData == null) {
				return;
			}

			AxisSettings axisSettings = new AxisSettings();
			axisSettings.Initialize(gameplayInputSettingsData, grounded);

			bool invertX = ShouldInvertDirection(gameEntity);

			// Order sets priority: hook, then jump, then slide; each successful check returns.
			if (CheckHook(frame, entity, gameplayInputSettingsData, speedRunnersSettingsData, inputCheckData.Hook, inputBuffer, grounded, invertX)) {
				return;
			}

			if (CheckJump(frame, entity, gameplayInputSettingsData, speedRunnersSettingsData, inputCheckData.Jump, inputBuffer, grounded, invertX)) {
				return;
			}

			if (CheckSlide(frame, entity, gameplayInputSettingsData, speedRunnersSettingsData, inputCheckData.Slide, inputBuffer, grounded, invertX)) {
				return;
			}
		}

		private static unsafe void OnEvaluateEntityThrow(Frame frame, GameplayInputSettingsData gameplayInputSettingsData, DetectEntityThrow_Behaviour entityThrowBehaviour, EntityRef entity, Grab* grab, EntityRef grabbedEntity, bool grounded) {
			if (!EntityUtils.TryGetGameEntity(frame, entity, out GameEntity* gameEntity) || !EntityUtils.TryGetInputBuffer(frame, entity, out InputBuffer* inputBuffer)) {
				return;
			}

			// A throw is a flick of the stick; Left and Right are read relative to facing. As in
			// OnEvaluateDefault, the first check that fires ends the evaluation.
			bool invertX = ShouldInvertDirection(gameEntity);
			if (CheckThrow(frame, entity, gameplayInputSettingsData, entityThrowBehaviour.ThrowUp, InputDirection.Up, inputBuffer, grounded, invertX)
				|| CheckThrow(frame, entity, gameplayInputSettingsData, entityThrowBehaviour.ThrowDown, InputDirection.Down, inputBuffer, grounded, invertX)
				|| CheckThrow(frame, entity, gameplayInputSettingsData, entityThrowBehaviour.ThrowBack, InputDirection.Left, inputBuffer, grounded, invertX, true)) {
				return;
			}
			CheckThrow(frame, entity, gameplayInputSettingsData, entityThrowBehaviour.ThrowForward, InputDirection.Right, inputBuffer, grounded, invertX);
		}

		/// <summary>
		/// A back throw turns the thrower first, so the entity leaves forward from the new facing.
		/// </summary>
		private static unsafe bool CheckThrow(Frame frame, EntityRef entity, GameplayInputSettingsData gameplayInputSettingsData, InputTransition inputTransition, InputDirection direction, InputBuffer* inputBuffer, bool grounded, bool invertX, bool forceTurn = false) {
			if (inputTransition.Action == InputAction.None) {
				return false;
			}

			// Settings are built for a flick in the current grounded state, giving the deadzone,
			// threshold, angle range and buffer window for the check.
			InputDirectionSettings directionInfo = gameplayInputSettingsData.GenerateDirectionSettings(direction, flick: true, grounded: grounded);
			if (inputBuffer->WasDirectionJustPressed(direction, out _, directionInfo.Deadzone, directionInfo.Threshold, directionInfo.MinAngle, directionInfo.MaxAngle, invertX, -1, directionInfo.BufferFrames)) {
				EvaluateInputAction(frame, entity, inputTransition.Action, inputTransition.GroupToExecute, inputTransition.TargetState, forceTurn);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only a facing of exactly -1 inverts.
		/// </summary>
		public static unsafe bool ShouldInvertDirection(GameEntity* gameEntity) {
			return (gameEntity->FacingDirection == -1);
		}

		private static unsafe void EvaluateInputAction(Frame frame, EntityRef entity, InputAction action, ExecuteGroupEvent executeGroupEvent, ChangeStateEvent changeStateEvent, bool forceTurn = false) {
			// Actions other than ChangeState and ExecuteGroup do nothing.
			switch (action) {
				case InputAction.ChangeState:
					// Turning before the state change lets the new state start from the flipped
					// facing. Among the callers here, only the back throw passes forceTurn.
					if (forceTurn && EntityUtils.TryGetGameEntity(frame, entity, out GameEntity* gameEntity)) {
						gameEntity->InvertFacingDirection(frame, gameEntity);
					}
					if (EntityUtils.TryGetCustomAnimator(frame, entity, out CustomAnimator* animator)) {
						// The animator blend over the transition's TransitionFrames starts before
						// the state change.
						animator->StartTransitionBlend(frame, changeStateEvent.TransitionFrames);
					}

					if (EntityUtils.TryGetStateMachine(frame, entity, out StateMachine* stateMachine)) {
						stateMachine->ChangeState(frame, changeStateEvent.StateName.Hash);
					}
					break;
				case InputAction.ExecuteGroup:
					if (EntityUtils.TryGetStateMachine(frame, entity, out stateMachine)) {
						stateMachine->ExecuteGroup(frame, executeGroupEvent.GroupName, executeGroupEvent.ExecutionMode);
					}
					break;
			}
		}
	}
}
