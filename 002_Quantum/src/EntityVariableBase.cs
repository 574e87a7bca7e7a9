/*
 * Reads and writes one fixed-point value on an entity, where the value is chosen by two numbers:
 * Source picks a component kind and SourceVariableIndex picks a field within it. Both SetValue and
 * GetValue first resolve the target entity from TargetEntity and TargetIndexParameterID. Sources
 * above 99 go to the game-specific Extended methods, and all lower values are cast to
 * ComponentSource. GetValue also produces values with no component behind them: constants, text
 * hashes, entity-type numbers, buffered-input checks, and math nodes that recursively evaluate the
 * child variables returned by GetInputA/B/C. Missing targets or components make SetValue do
 * nothing and GetValue return 0.
 */
using System;
using System.Linq;
using Photon.Deterministic;

namespace Quantum
{
	/// <summary>
	/// Serializable so its public fields can be configured as data; subclasses only supply the up
	/// to three child inputs used by Math sources.
	/// </summary>
	[Serializable]
	public abstract class EntityVariableBase
	{
		/// <summary>
		/// Constant read back directly by Float sources; Boolean sources reduce it to 1 or 0.
		/// </summary>
		public FP FloatValue = 0;
		/// <summary>
		/// Which entity to act on, relative to the CachedEntityData passed in;
		/// TargetIndexParameterID is handed along with it to EntityUtils.TryGetTargetEntity.
		/// </summary>
		public BehaviourTargetEntity TargetEntity;
		public HashString TargetIndexParameterID;
		/// <summary>
		/// Values 0 to 99 are read as ComponentSource, and 100 and above as
		/// GameSpecificComponentSource; the same int is cast to each enum.
		/// </summary>
		public int Source;
		/// <summary>
		/// Cast to the per-component variable enum (TransformVariable, MathOperation, InputVariable
		/// and so on) that matches Source, and returned as-is for EntityType.
		/// </summary>
		public int SourceVariableIndex;
		/// <summary>
		/// Used three ways: its Value names a state machine variable, its Hash keys moveset use
		/// counts, and its Hash is the result of Text sources.
		/// </summary>
		public HashString ParameterID;

		/// <summary>
		/// Only the first element is checked by the BufferCheck input variable; an empty array
		/// makes that check return 0.
		/// </summary>
		public InputBufferEventChecker[] InputActions = Array.Empty<InputBufferEventChecker>();
		/// <summary>
		/// Decides how InputPrerequisites combine once the main input has matched; see the loop in
		/// GetValue.
		/// </summary>
		public InputPrerequisiteMode PrerequisiteEvaluation;
		/// <summary>
		/// Each prerequisite is checked starting from the buffer index where the main input
		/// matched.
		/// </summary>
		public InputBufferEventChecker[] InputPrerequisites = Array.Empty<InputBufferEventChecker>();
		public int SelectedStatusEffectType;
		public bool IgnoreOriginEntity;
		public BehaviourTargetEntity OriginEntity;
		public HashString OriginIndexParameterID;

		/// <summary>
		/// Child variables for Math sources; a unary operation reads only A, binary ones read A and
		/// B, and three-argument ones read A, B and C.
		/// </summary>
		public abstract EntityVariableBase GetInputA();
		public abstract EntityVariableBase GetInputB();
		public abstract EntityVariableBase GetInputC();

		/// <summary>
		/// Built once, when the type is first initialised, from every status effect type known at
		/// that moment.
		/// </summary>
		public static HashString[] StatusEffectsTypes = StatusEffectType.GetAllStatusEffects().ToArray();

		/// <summary>
		/// Writes value into the field that Source and SourceVariableIndex select on the resolved
		/// target. Sources with no writable field, such as Float, Math, Input or Text, reach the
		/// default branch and change nothing.
		/// </summary>
		public unsafe void SetValue(Frame frame, CachedEntityData entityData, FP value) {

			if(!EntityUtils.TryGetTargetEntity(frame, entityData, TargetEntity, TargetIndexParameterID, out var targetEntity)) {
				return;
			}
			// Game-specific sources get the resolved target, not the caller's entityData.
			if (Source > 99) {
				ExtendedSetValue(frame, targetEntity, value);
				return;
			}

			switch ((ComponentSource)Source) {
				case ComponentSource.Transform:
					// CachedEntityData holds component pointers that are null when the entity
					// lacks that component, so each case checks before dereferencing.
					if (targetEntity.Transform == null) {
						return;
					}
					switch ((TransformVariable)SourceVariableIndex) {
						// Position changes go through PhysicsSystem.TeleportEntity rather than
						// writing Transform directly, and the other axis is read back so only one
						// coordinate moves.
						case TransformVariable.PositionX:
							PhysicsSystem.TeleportEntity(frame, targetEntity.Entity, new FPVector2(value, targetEntity.Transform->Position.Y));
							break;
						case TransformVariable.PositionY:
							PhysicsSystem.TeleportEntity(frame, targetEntity.Entity, new FPVector2(targetEntity.Transform->Position.X, value));
							break;
						case TransformVariable.Rotation:
							targetEntity.Transform->Rotation = value;
							break;
						// Stored rotation is in radians: writing 90 stores 90 * Deg2Rad, about
						// 1.5708.
						case TransformVariable.RotationDegrees:
							targetEntity.Transform->Rotation = value * FP.Deg2Rad;
							break;
					}
					break;
				case ComponentSource.GameEntity:
					if(targetEntity.GameEntity == null) {
						return;
					}
					targetEntity.GameEntity->SetValue(frame, (GameEntityVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.PhysicsBody:
					if (targetEntity.PhysicsBody == null) {
						return;
					}
					targetEntity.PhysicsBody->SetValue(frame, (PhysicsBodyVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.KinematicBody:
					if (targetEntity.KinematicBody == null) {
						return;
					}
					targetEntity.KinematicBody->SetValue((KinematicBodyVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.Trigger:
					// Components not cached on CachedEntityData are looked up in the frame by
					// entity instead.
					if(!EntityUtils.TryGetTrigger(frame, targetEntity.Entity, out var trigger)) {
						return;
					}
					trigger->SetValue(frame, (TriggerVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.PhysicsCollider:
					if (!EntityUtils.TryGetPhysicsCollider(frame, targetEntity.Entity, out var physicsCollider)) {
						return;
					}
					switch ((PhysicsColliderVariable)SourceVariableIndex) {
						case PhysicsColliderVariable.Enabled:
							// The collider's only writable field here is Enabled, set from the
							// value converted to a boolean.
							physicsCollider->Enabled = value.ToBoolean();
							break;
					}
					break;
				case ComponentSource.StateMachineVariable:
					if (targetEntity.StateMachine == null) {
						return;
					}
					// State machine variables are addressed by the parameter's Value, not by
					// SourceVariableIndex.
					targetEntity.StateMachine->SetVariable(frame, ParameterID.Value, value);
					break;
				case ComponentSource.Combat:
					if (targetEntity.Combat == null) {
						return;
					}
					targetEntity.Combat->SetValue(frame, (CombatVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.Grab:
					if (targetEntity.Grab == null) {
						return;
					}
					targetEntity.Grab->SetValue(frame, (GrabVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.StateMachine:
					if(targetEntity.StateMachine == null) {
						return;
					}
					targetEntity.StateMachine->SetValue(frame, (StateMachineVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.CombatDamage:
					if (!EntityUtils.TryGetCombatDamage(frame, targetEntity.Entity, out var combatDamage)) {
						return;
					}
					combatDamage->SetValue(frame, targetEntity.Entity, (CombatDamageVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.CombatStamina:
					if (!EntityUtils.TryGetCombatStamina(frame, targetEntity.Entity, out var combatStamina)) {
						return;
					}
					combatStamina->SetValue(frame, targetEntity.Entity, (CombatStaminaVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.CombatStocks:
					if (!EntityUtils.TryGetCombatStocks(frame, targetEntity.Entity, out var combatStocks)) {
						return;
					}
					combatStocks->SetValue(frame, targetEntity.Entity, (CombatStocksVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.CombatBlock:
					if (!EntityUtils.TryGetCombatBlock(frame, targetEntity.Entity, out var combatBlock)) {
						return;
					}
					combatBlock->SetValue(frame, (CombatBlockVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.CombatTech:
					if (!EntityUtils.TryGetCombatTech(frame, targetEntity.Entity, out var combatTech)) {
						return;
					}
					combatTech->SetValue(frame, (CombatTechVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.CombatCharge:
					if (!EntityUtils.TryGetCombatCharge(frame, targetEntity.Entity, out var combatCharge)) {
						return;
					}
					combatCharge->SetValue(frame, (CombatChargeVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.CombatArmor:
					if (!EntityUtils.TryGetCombatArmor(frame, targetEntity.Entity, out var combatArmor)) {
						return;
					}
					combatArmor->SetValue(frame, (CombatArmorVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.CombatDI:
					if (!EntityUtils.TryGetCombatDI(frame, targetEntity.Entity, out var combatDI)) {
						return;
					}
					combatDI->SetValue(frame, (CombatDIVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.MovesetLimiter:
					if (!EntityUtils.TryGetMovesetLimiter(frame, targetEntity.Entity, out var movesetLimiter)) {
						return;
					}
					// Move uses are keyed by the parameter's Hash and the value is converted to an
					// int before it is stored.
					movesetLimiter->UpdateMoveUses(frame, ParameterID.Hash, (int)value);
					break;
				case ComponentSource.CameraTarget:
					if (!EntityUtils.TryGetCameraTarget(frame, targetEntity.Entity, out var cameraTarget)) {
						return;
					}
					cameraTarget->SetValue(frame, (CameraTargetVariable)SourceVariableIndex, value);
					break;
				case ComponentSource.StatusEffects:
					if (!EntityUtils.TryGetStatusEffectsHolder(frame, targetEntity.Entity, out var statusEffectsHolder)) {
						return;
					}
					statusEffectsHolder->SetValue(frame, (StatusEffectsVariable)SourceVariableIndex, value);
					break;

				case ComponentSource.VisibilitySource:
					if (!EntityUtils.TryGetVisibilitySource(frame, targetEntity.Entity, out var visibilitySource)) {
						return;
					}
					visibilitySource->SetValue(frame, (VisibilitySourceVariable)SourceVariableIndex, value);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Handles Source values above 99; only the character source is written, and any other
		/// value does nothing.
		/// </summary>
		private unsafe void ExtendedSetValue(Frame frame, CachedEntityData entityData, FP value) {
			var sourceType = (GameSpecificComponentSource)Source;
			switch (sourceType) {
				case GameSpecificComponentSource.SpeedRunnersCharacter:
					if (!EntityUtils.TryGetSpeedRunnersCharacter(frame, entityData.Entity, out var character)) {
						return;
					}
					character->SetValue(frame, (SpeedRunnersCharacterVariable)SourceVariableIndex, value);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Returns the selected value from the resolved target, or 0 when the target, the component
		/// or a matching case is missing. Math nodes recurse into their child variables, so one
		/// call can evaluate a whole expression tree.
		/// </summary>
		public unsafe FP GetValue(Frame frame, CachedEntityData entityData) {
			if (!EntityUtils.TryGetTargetEntity(frame, entityData, TargetEntity, TargetIndexParameterID, out var targetEntity)) {
				return 0;
			}

			// The local starts at 0 and ExtendedGetValue resets it anyway, so an unknown
			// game-specific source yields 0.
			if (Source > 99) {
				FP value = 0;
				ExtendedGetValue(frame, targetEntity, ref value);
				return value;
			}

			var sourceType = (ComponentSource)Source;

			switch (sourceType) {
				case ComponentSource.Float:
					return FloatValue;
				case ComponentSource.Math:
					// Returns 0 only when all three children are absent.
					if(GetInputA() == null && GetInputB() == null && GetInputC() == null) {
						return 0;
					}
					switch ((MathOperation)SourceVariableIndex) {
						// Children are evaluated against this node's resolved target, so a child's
						// TargetEntity is resolved relative to it and not to the original caller.
						case MathOperation.Add: return GetInputA().GetValue(frame, targetEntity) + GetInputB().GetValue(frame, targetEntity);
						case MathOperation.Subtract: return GetInputA().GetValue(frame, targetEntity) - GetInputB().GetValue(frame, targetEntity);
						case MathOperation.Multiply: return GetInputA().GetValue(frame, targetEntity) * GetInputB().GetValue(frame, targetEntity);
						case MathOperation.Divide: return GetInputA().GetValue(frame, targetEntity) / GetInputB().GetValue(frame, targetEntity);
						case MathOperation.Sqrt: return FPMath.Sqrt(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Abs: return FPMath.Abs(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Min: return FPMath.Min(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity));
						case MathOperation.Max: return FPMath.Max(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity));
						case MathOperation.Mod: return GetInputA().GetValue(frame, targetEntity) % GetInputB().GetValue(frame, targetEntity);
						case MathOperation.Clamp: return FPMath.Clamp(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity), GetInputC().GetValue(frame, targetEntity));
						case MathOperation.Repeat: return FPMath.Repeat(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity));
						case MathOperation.Floor: return FPMath.Floor(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Ceiling: return FPMath.Ceiling(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Round: return FPMath.Round(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Sign: return FPMath.Sign(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.SignZero: return FPMath.SignZero(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Exp: return FPMath.Exp(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Sin: return FPMath.Sin(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Cos: return FPMath.Cos(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Tan: return FPMath.Tan(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Atan: return FPMath.Atan(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Atan2: return FPMath.Atan2(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity));
						case MathOperation.Log: return FPMath.Log(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity));
						case MathOperation.Log10: return FPMath.Log10(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Log2: return FPMath.Log2(GetInputA().GetValue(frame, targetEntity));
						case MathOperation.Lerp: return FPMath.Lerp(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity), GetInputC().GetValue(frame, targetEntity));
						case MathOperation.LerpRadians: return FPMath.LerpRadians(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity), GetInputC().GetValue(frame, targetEntity));
						case MathOperation.InverseLerp: return FPMath.InverseLerp(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity), GetInputC().GetValue(frame, targetEntity));
						case MathOperation.InverseLerpUnclamped: return FPMath.InverseLerpUnclamped(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity), GetInputC().GetValue(frame, targetEntity));
						case MathOperation.MoveToward: return MathUtils.MoveTowards(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity), GetInputC().GetValue(frame, targetEntity));
						case MathOperation.MoveTowardAngle: return MathUtils.MoveTowardsAngle(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity), GetInputC().GetValue(frame, targetEntity));
						case MathOperation.SmoothStep: return FPMath.SmoothStep(GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity), GetInputC().GetValue(frame, targetEntity));
						case MathOperation.Rad2Deg: return FP.Rad2Deg * GetInputA().GetValue(frame, targetEntity);
						case MathOperation.Deg2Rad: return FP.Deg2Rad * GetInputA().GetValue(frame, targetEntity);
						// Exact test for 1: A = 1 returns B, while A = 0.5 or 2 returns C.
						case MathOperation.Select: return GetInputA().GetValue(frame, targetEntity) == 1 ? GetInputB().GetValue(frame, targetEntity) : GetInputC().GetValue(frame, targetEntity);
						// Comparisons yield 1 for true and 0 for false, so they can feed Select or
						// other math nodes.
						case MathOperation.Equals: return (GetInputA().GetValue(frame, targetEntity) == GetInputB().GetValue(frame, targetEntity) ? 1 : 0);
						case MathOperation.NotEquals: return (GetInputA().GetValue(frame, targetEntity) != GetInputB().GetValue(frame, targetEntity) ? 1 : 0);
						case MathOperation.Greater: return (GetInputA().GetValue(frame, targetEntity) > GetInputB().GetValue(frame, targetEntity) ? 1 : 0);
						case MathOperation.GreaterOrEquals: return (GetInputA().GetValue(frame, targetEntity) >= GetInputB().GetValue(frame, targetEntity) ? 1 : 0);
						case MathOperation.Less: return (GetInputA().GetValue(frame, targetEntity) < GetInputB().GetValue(frame, targetEntity) ? 1 : 0);
						case MathOperation.LessOrEquals: return (GetInputA().GetValue(frame, targetEntity) <= GetInputB().GetValue(frame, targetEntity) ? 1 : 0);
						case MathOperation.Random: return MathUtils.Random(frame, GetInputA().GetValue(frame, targetEntity), GetInputB().GetValue(frame, targetEntity));
					}
					// An unlisted MathOperation leaves the switch and ends at the final return 0.
					break;
				case ComponentSource.Transform:
					if (targetEntity.Transform == null) {
						return 0;
					}
					switch ((TransformVariable)SourceVariableIndex) {
						case TransformVariable.PositionX: return targetEntity.Transform->Position.X;
						case TransformVariable.PositionY: return targetEntity.Transform->Position.Y;
						case TransformVariable.Rotation: return targetEntity.Transform->Rotation;
						// Reading in degrees is the inverse of the write path: a stored rotation
						// of pi returns 180.
						case TransformVariable.RotationDegrees: return targetEntity.Transform->Rotation * FP.Rad2Deg;
					}
					break;
				case ComponentSource.GameEntity:
					if (targetEntity.GameEntity == null) {
						return 0;
					}
					return targetEntity.GameEntity->GetValue((GameEntityVariable)SourceVariableIndex);
				case ComponentSource.PhysicsBody:
					if (targetEntity.PhysicsBody == null) {
						return 0;
					}
					return targetEntity.PhysicsBody->GetValue(frame, (PhysicsBodyVariable)SourceVariableIndex);
				case ComponentSource.KinematicBody:
					if (targetEntity.KinematicBody == null) {
						return 0;
					}
					return targetEntity.KinematicBody->GetValue((KinematicBodyVariable)SourceVariableIndex);
				case ComponentSource.Trigger:
					if (EntityUtils.TryGetTrigger(frame, targetEntity.Entity, out var trigger)) {
						return trigger->GetValue(frame, (TriggerVariable)SourceVariableIndex);
					}
					break;
				case ComponentSource.PhysicsCollider:
					if (EntityUtils.TryGetPhysicsCollider(frame, targetEntity.Entity, out var physicsCollider)) {
						switch ((PhysicsColliderVariable)SourceVariableIndex) {
							case PhysicsColliderVariable.Enabled:
								return physicsCollider->Enabled ? 1 : 0;
						}
					}
					break;
				case ComponentSource.StateMachineVariable:
					if (targetEntity.StateMachine == null) {
						return 0;
					}
					return targetEntity.StateMachine->GetVariable(frame, ParameterID.Value);
				case ComponentSource.Input:
					if(targetEntity.InputBuffer == null) {
						return 0;
					}
					switch((InputVariable)SourceVariableIndex) {
						case InputVariable.LeftStickX:
							return targetEntity.InputBuffer->CurrentLeftStickX;
						case InputVariable.LeftStickY:
							return targetEntity.InputBuffer->CurrentLeftStickY;
						case InputVariable.BufferCheck:
							// Buffer check: tests the first configured input against the buffer,
							// applies prerequisites, and consumes the matched input before
							// returning its OutputValue.
							var settingsData = frame.SimulationConfig.GetGameplayInputSettingsData(frame);

							// With no physics body the entity counts as grounded; facing left
							// means a FacingDirection of -1.
							var groundedState = true;
							var facingLeft = false;
							if (targetEntity.PhysicsBody != null) {
								groundedState = targetEntity.PhysicsBody->Grounded;
							}
							if(targetEntity.GameEntity != null) {
								facingLeft = targetEntity.GameEntity->FacingDirection == -1;
							}
							if (InputActions.Length > 0) {
								var a = InputActions[0];
								var innerBufferIndex = 0;
								// The -1 start index and the out innerBufferIndex mark where in
								// the buffer the main input was found.
								var triggeredInputs = a.Check(settingsData, targetEntity.InputBuffer, out innerBufferIndex, -1, groundedState, facingLeft);
								if (triggeredInputs) {
									// With no prerequisites, a match spends the input at the index
									// where it was found and returns the action's OutputValue.
									if(InputPrerequisites.Length == 0) {
										if(a.ActionType == InputBufferEventChecker.InputActionTypes.Button) {
											targetEntity.InputBuffer->SpendAction(a.Button, innerBufferIndex);
										} else {
											targetEntity.InputBuffer->SpendDirection(a.Direction, innerBufferIndex);
										}
										return a.OutputValue;
									}
								} else {
									return 0;
								}
								// Only reached when the main input matched and prerequisites
								// exist.
								for (int i = 0; i < InputPrerequisites.Length; i++) {
									int innerInnerBufferIndex;
									if (InputPrerequisites[i].Check(settingsData, targetEntity.InputBuffer, out innerInnerBufferIndex, innerBufferIndex, groundedState, facingLeft)) {
										// In Any or AnyOrMain mode, the first matching
										// prerequisite returns its own OutputValue at once, and
										// the main input is not spent.
										if (PrerequisiteEvaluation == InputPrerequisiteMode.Any || PrerequisiteEvaluation == InputPrerequisiteMode.AnyOrMain) {
											return InputPrerequisites[i].OutputValue;
										}
									} else if(PrerequisiteEvaluation == InputPrerequisiteMode.All) {
										return 0;
									}
								}
								// Reached when All mode found every prerequisite matched, or when
								// no prerequisite matched in an Any mode. The main input is spent
								// and its value returned in both cases.
								if (a.ActionType == InputBufferEventChecker.InputActionTypes.Button) {
									targetEntity.InputBuffer->SpendAction(a.Button, innerBufferIndex);
								} else {
									targetEntity.InputBuffer->SpendDirection(a.Direction, innerBufferIndex);
								}
								return a.OutputValue;
							}
							// Only reached when InputActions is empty, which gives 0.
							break;
						case InputVariable.NormalizedLeftStickX:
							return targetEntity.InputBuffer->NormalizedLeftStickX(frame);
						case InputVariable.NormalizedLeftStickY:
							return targetEntity.InputBuffer->NormalizedLeftStickY(frame);
						case InputVariable.LeftStickForward:
							return targetEntity.InputBuffer->NormalizedLeftStickForward(frame);
						case InputVariable.LeftStickBack:
							return targetEntity.InputBuffer->NormalizedLeftStickBack(frame);
					}
					break;
				case ComponentSource.Combat:
					if (targetEntity.Combat == null) {
						return 0;
					}
					switch ((CombatVariable)SourceVariableIndex) {
						// Every CombatVariable is passed straight to the combat component.
						default:
							return targetEntity.Combat->GetValue(frame, (CombatVariable)SourceVariableIndex);
					}
				case ComponentSource.LastReceivedHit:
						if (targetEntity.Combat == null) {
							return 0;
						}
						// Hit info is read from the combat component's stored last-hit records, so
						// it needs Combat present too.
						return targetEntity.Combat->LastReceivedHit.GetValue((HitInfoVariable)SourceVariableIndex);
				case ComponentSource.LastInflictedHit:
						if (targetEntity.Combat == null) {
							return 0;
						}
						return targetEntity.Combat->LastInflictedHit.GetValue((HitInfoVariable)SourceVariableIndex);
				case ComponentSource.Grab:
					if (targetEntity.Grab == null) {
						return 0;
					}
					return targetEntity.Grab->GetValue(frame, (GrabVariable)SourceVariableIndex);
				case ComponentSource.StateMachine:
					if (targetEntity.StateMachine == null) {
						return 0;
					}
					return targetEntity.StateMachine->GetValue(frame, (StateMachineVariable)SourceVariableIndex);
				case ComponentSource.Text:
					//Return hash of string
					return ParameterID.Hash;
				case ComponentSource.Boolean:
					// FloatValue 0 gives 0; any other value, such as -3, gives 1.
					return FloatValue != 0 ? 1 : 0;
				case ComponentSource.CombatDamage:
					if (EntityUtils.TryGetCombatDamage(frame, targetEntity.Entity, out var combatDamage)) {
						return combatDamage->GetValue(frame, (CombatDamageVariable)SourceVariableIndex);
					}
					break;
				case ComponentSource.CombatStamina:
					if (EntityUtils.TryGetCombatStamina(frame, targetEntity.Entity, out var combatStamina)) {
						return combatStamina->GetValue(frame, (CombatStaminaVariable)SourceVariableIndex);
					}
					break;
				case ComponentSource.CombatStocks:
					if (EntityUtils.TryGetCombatStocks(frame, targetEntity.Entity, out var combatStocks)) {
						return combatStocks->GetValue(frame, (CombatStocksVariable)SourceVariableIndex);
					}
					break;
				case ComponentSource.CombatBlock:
					if (EntityUtils.TryGetCombatBlock(frame, targetEntity.Entity, out var combatBlock)) {
						return combatBlock->GetValue(frame, (CombatBlockVariable)SourceVariableIndex);
					}
					break;
				case ComponentSource.CombatTech:
					if (EntityUtils.TryGetCombatTech(frame, targetEntity.Entity, out var combatTech)) {
						return combatTech->GetValue(frame, (CombatTechVariable)SourceVariableIndex);
					}
					break;
				case ComponentSource.CombatCharge:
					if (EntityUtils.TryGetCombatCharge(frame, targetEntity.Entity, out var combatCharge)) {
						return combatCharge->GetValue(frame, (CombatChargeVariable)SourceVariableIndex);
					}
					break;
				case ComponentSource.CombatArmor:
					if (EntityUtils.TryGetCombatArmor(frame, targetEntity.Entity, out var combatArmor)) {
						return combatArmor->GetValue(frame, (CombatArmorVariable)SourceVariableIndex);
					}
					break;
				case ComponentSource.CombatDI:
					if (EntityUtils.TryGetCombatDI(frame, targetEntity.Entity, out var combatDI)) {
						return combatDI->GetValue(frame, (CombatDIVariable)SourceVariableIndex);
					}
					break;
				case ComponentSource.MovesetLimiter:
					if (EntityUtils.TryGetMovesetLimiter(frame, targetEntity.Entity, out var movesetLimiter)) {
						return movesetLimiter->GetMoveUses(frame, ParameterID.Hash);
					}
					break;
				case ComponentSource.CameraTarget:
					if (EntityUtils.TryGetCameraTarget(frame, targetEntity.Entity, out var cameraTarget)) {
						return cameraTarget->GetValue(frame, (CameraTargetVariable)SourceVariableIndex);
					}
					break;
				case ComponentSource.StatusEffects:
					if (EntityUtils.TryGetStatusEffectsHolder(frame, targetEntity.Entity, out var statusEffectsHolder)) {
						// This passes the caller's original entityData, not the resolved target,
						// plus this variable itself.
						return statusEffectsHolder->GetValue(frame, (StatusEffectsVariable)SourceVariableIndex, entityData, this);
					}
					break;

				case ComponentSource.VisibilitySource:
					if (EntityUtils.TryGetVisibilitySource(frame, targetEntity.Entity, out var visibilitySource)) {
						return visibilitySource->GetValue(frame, (VisibilitySourceVariable)SourceVariableIndex);
					}
					break;
				case ComponentSource.EntityType:
					// The index itself is the value, with no component read.
					return SourceVariableIndex;
			}

			// Shared fallback for missing components, unmatched enum cases and unknown sources.
			return 0;
		}

		/// <summary>
		/// Reads the game-specific value for Source values above 99 into the ref argument. It
		/// resets the argument to 0 first, so unmatched sources or a missing character component
		/// leave 0.
		/// </summary>
		private unsafe void ExtendedGetValue(Frame frame, CachedEntityData entityData, ref FP value) {
			value = 0;
			var sourceType = (GameSpecificComponentSource)Source;
			switch (sourceType) {
				case GameSpecificComponentSource.SpeedRunnersCharacter:
					if(EntityUtils.TryGetSpeedRunnersCharacter(frame, entityData.Entity, out var speedRunnersCharacter)) {
						value = speedRunnersCharacter->GetValue(frame, (SpeedRunnersCharacterVariable)SourceVariableIndex);
					}
					break;
				default:
					break;
			}
		}
	}
}
