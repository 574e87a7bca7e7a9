/*
 * Describes how to build one kind of game entity: the prototype costumes it can spawn from, plus a
 * flag for each optional component, paired with the asset reference that component needs. Spawn
 * only creates the entity from a costume prototype. Initialize is a separate step that sets up the
 * GameEntity header, adds character-specific components by entity type, and then adds each flagged
 * component in a fixed order. The state machine is added last. Flags left false add nothing.
 */
using System;
using Photon.Deterministic;
using Quantum.Inspector;

namespace Quantum
{
	[Serializable]
	public class GameEntityData : AssetObject
	{
		[Header("General Settings")] 
		public HashString       EntityName;
		public GameEntityType   EntityType;
		public FPVector2        RotationPivot;

		/// <summary>
		/// Index 0 is the fallback for any out-of-range costume index, so this array needs at least
		/// one entry for Spawn to succeed.
		/// </summary>
		public AssetRefEntityPrototype[] EntityPrototypeCostumes = new AssetRefEntityPrototype[0];
		
		[Header("Entity Modifier")]
		public bool HasEntityModifier;

		[Header("State Machine")]
		public bool              HasStateMachine;
		/// <summary>
		/// Each reference field is hidden in the inspector while its flag is false, and Initialize
		/// reads it only when that flag is set.
		/// </summary>
		[DrawIf("HasStateMachine", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public AssetRefStateMachineData StateMachineData;
		
		[Header("Custom Animator")]
		public bool              HasCustomAnimator;
		[DrawIf("HasCustomAnimator", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public AssetRefAnimationsPoolData AnimationsPoolData;
		[DrawIf("HasCustomAnimator", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public AssetRefAnimationBakedJointsData BakedJointsData;
		
		[Header("Combat")]
		public bool              HasCombat;
		[DrawIf("HasCombat", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public AssetRefCombatData CombatData;
		
		[Header("Grab")]
		public bool              HasGrab;
		[DrawIf("HasGrab", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public AssetRefGrabData GrabData;

		[Header("Physics")]
		public bool              HasPhysicsBody;
		[DrawIf("HasPhysicsBody", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public AssetRefPhysicsData PhysicsData;
		
		[Header("Edge Grab")]
		public bool              HasEdgeGrab;
		[DrawIf("HasEdgeGrab", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public FPVector2        EdgeHook;
		[DrawIf("HasEdgeGrab", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public SimpleAABB       EdgeGrabBox;
		[DrawIf("HasEdgeGrab", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public StateNotificationMode EdgeGrabNotificationMode;
		/// <summary>
		/// Both conditions apply, so EdgeGrabState shows only when edge grab is enabled and its
		/// notification mode is non-zero.
		/// </summary>
		[DrawIf("HasEdgeGrab", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		[DrawIf("EdgeGrabNotificationMode", 0, DrawIfCompareOperator.NotEqual, DrawIfHideType.Hide)]
		public HashString       EdgeGrabState;
		[DrawIf("HasEdgeGrab", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public int FramesToIgnoreEdgeGrab = 20;
		[DrawIf("HasEdgeGrab", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public int EdgeGrabCooldownFrames = 25;
		
		[Header("Jumps")]
		public bool              HasJumps;
		[DrawIf("HasJumps", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public AssetRefJumpSettingsData JumpSettings;
		
		[Header("Moveset Limits")]
		public bool              HasMovesetLimiter;
		[DrawIf("HasMovesetLimiter", true, DrawIfCompareOperator.Equal, drawHideType: DrawIfHideType.Hide)]
		public AssetRefMovesetLimiterData MovesetLimiterData;
		
		/// <summary>
		/// Adds nothing beyond what the chosen prototype holds; the components from this asset
		/// arrive only when Initialize is called on the entity.
		/// </summary>
		public EntityRef Spawn(Frame frame, int costumeIndex = 0)
		{
			var prototypePath = GetEntityPrototypeCostume(costumeIndex);
			EntityRef entity = frame.Create(prototypePath);
			return entity;
		}

		/// <summary>
		/// Each enabled component is built and initialized locally and then stored with frame.Set.
		/// The state machine is created after all other components have been set on the entity.
		/// </summary>
		public unsafe void Initialize(Frame frame, EntityRef entity)
		{
			// The header is initialized only if the entity already has a GameEntity; if it has
			// none, this step is skipped and the remaining setup still runs.
			if (EntityUtils.TryGetGameEntity(frame, entity, out GameEntity* gameEntity))
			{
				gameEntity->Initialize(this, entity, EntityType, EntityName);
			}
			
			// Only the Character type gets extra components here; every other type adds nothing at
			// this step.
			switch (EntityType)
			{
				case GameEntityType.Character:
					StellarCharacter player = new StellarCharacter() { Entity = entity };
					frame.Set(entity, player);
					
					InputBuffer inputBuffer = new InputBuffer { Entity = entity };
					// Enabled before frame.Set, so the stored input buffer starts enabled.
					inputBuffer.Enable();
					frame.Set(entity, inputBuffer);
					break;
			}
			
			if (HasCustomAnimator)
			{
				var customAnimator = new CustomAnimator();
				customAnimator.Initialize(frame, entity, AnimationsPoolData, this.BakedJointsData);
				frame.Set(entity, customAnimator);
			}
			
			if (HasCombat)
			{
				var combat = new Combat();
				combat.Initialize(frame, entity, CombatData);
				frame.Set(entity, combat);
			}
			
			if (HasGrab)
			{
				var grab = new Grab();
				grab.Initialize(frame, entity, GrabData);
				frame.Set(entity, grab);
			}
			
			if (HasPhysicsBody)
			{
				var physicsBody = new PhysicsBody();
				physicsBody.Initialize(frame, entity, this.PhysicsData);
				frame.Set(entity, physicsBody);
			}
			
			if (HasEdgeGrab)
			{
				var edgeGrab = new EdgeGrab();
				edgeGrab.Initialize(frame, entity);
				// Assigned after Initialize, so the asset's box and hook take precedence over any
				// values Initialize set.
				edgeGrab.CurrentRect = EdgeGrabBox;
				edgeGrab.EdgeHook = EdgeHook;
				frame.Set(entity, edgeGrab);
			}
			
			if (HasEntityModifier)
			{
				// Every multiplier starts at 1, so scale, speed and physics values are unchanged
				// until something alters them.
				var entityModifierTarget = new EntityModifierTarget
				{
					Entity = entity,
					EntityModifier = new EntityModifierInfo
					{
						ScaleMultiplier = 1,
						SpeedMultiplier = 1,
					},
					PhysicsModifier = new PhysicsModifierInfo
					{
						AccelerationMultiplier = 1,
						DecelerationMultiplier = 1,
						GravityMultiplier      = 1,
						VelocityMultiplier     = 1,
					}
				};
				
				frame.Set(entity, entityModifierTarget);
			}
			
			if (HasJumps)
			{
				var jump = new Jump()
				{
					Entity = entity,
					JumpData = this.JumpSettings
				};
				// Reset runs before frame.Set, so the stored jump component starts from its reset
				// state.
				jump.Reset(frame);
				frame.Set(entity, jump);
			}
			
			if (HasMovesetLimiter)
			{
				var movesetLimiter = new MovesetLimiter
				{
					MovesetLimiterData = this.MovesetLimiterData,
				};
				// Resets with the FromLand context before storing, so the limiter starts as it
				// would after a landing.
				movesetLimiter.Reset(frame, MovesetLimiterResetContext.FromLand);
				frame.Set(entity, movesetLimiter);
			}
			
			if (HasStateMachine)
			{
				var stateMachine = new StateMachine();
				stateMachine.Initialize(frame, entity, StateMachineData);
				frame.Set(entity, stateMachine);
			}
		}

		/// <summary>
		/// Valid indices from 0 to Length-1 return their own costume. Any other value, including
		/// negatives, falls back to index 0; for example, index 5 with three costumes returns
		/// costume 0.
		/// </summary>
		private AssetRefEntityPrototype GetEntityPrototypeCostume(int index)
		{
			if (index > -1 && index < EntityPrototypeCostumes.Length)
				return EntityPrototypeCostumes[index];
			return EntityPrototypeCostumes[0];
		}
	}
}
