/*
 * State behaviours that drive visual feedback from the simulation. They write tint hashes into
 * GameEntity tint slots, raise PlayVFX, StopVFX and StopAllVFX frame events keyed by a VFXID hash
 * and the entity, and create or edit a VisualShake component. Each acts in OnExecute, and some
 * offer an undo in OnExit guarded by a StopOnExit flag. A tint slot holds a hash, and writing 0
 * clears it.
 */
namespace Quantum
{
	using Photon.Deterministic;
	using Quantum.Inspector;
	using System;

	/// <summary>
	/// Writes the configured tint hash into the one GameEntity slot that matches TintData.Category.
	/// A category outside the four listed changes nothing.
	/// </summary>
	[Serializable]
	public unsafe class PlayTint_Behaviour : StateBehaviour
	{
		public RuntimeTintData TintData;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			switch (TintData.Category)
			{
				case TintCategories.Entity:
					targetEntityData.GameEntity->ActiveEntityTint = TintData.TindID.Hash;
					break;
				case TintCategories.Gameplay:
					targetEntityData.GameEntity->ActiveGameplayTint = TintData.TindID.Hash;
					break;
				case TintCategories.Status:
					targetEntityData.GameEntity->ActiveStatusTint = TintData.TindID.Hash;
					break;
				case TintCategories.Overall:
					targetEntityData.GameEntity->ActiveOverallTint = TintData.TindID.Hash;
					break;
				default:
					break;
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Clears the same slot OnExecute wrote, setting it to 0 even if another behaviour has
			// since written a different tint there.
			if (TintData.StopOnExit)
			{
				switch (TintData.Category)
				{
					case TintCategories.Entity:
						targetEntityData.GameEntity->ActiveEntityTint = 0;
						break;
					case TintCategories.Gameplay:
						targetEntityData.GameEntity->ActiveGameplayTint = 0;
						break;
					case TintCategories.Status:
						targetEntityData.GameEntity->ActiveStatusTint = 0;
						break;
					case TintCategories.Overall:
						targetEntityData.GameEntity->ActiveOverallTint = 0;
						break;
					default:
						break;
				}
			}
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}

	/// <summary>
	/// Tint settings read by PlayTint_Behaviour: the hashed id, the slot it goes into, and whether
	/// exit clears that slot.
	/// </summary>
	[Serializable]
	public class RuntimeTintData
	{
		public HashString TindID;
		public TintCategories Category;
		public bool StopOnExit;
	}

	/// <summary>
	/// Raises a PlayVFX event whose attributes are resolved against the entity at execute time, and
	/// can raise a matching StopVFX on exit.
	/// </summary>
	[Serializable]
	public unsafe class PlayVFX_Behaviour : StateBehaviour
	{
		public HashString VFXID;
		public VFXPlayAttributes PlayAttributes;
		public bool StopOnExit;

		/// <summary>
		/// Used only when StopOnExit is set, which is also the DrawIf condition on this field.
		/// </summary>
		[DrawIf(nameof(StopOnExit), 1, DrawIfCompareOperator.Equal, (DrawIfHideType)3)]
		public VFXStopAttributes StopAttributes;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			var attributes = PlayAttributes;

			// With the EntityVariable source, the fixed Position is replaced by three per-axis
			// entity variables read now.
			if (attributes.PositionSource == VFXVectorSource.EntityVariable)
			{
				attributes.Position = new FPVector3(
					attributes.PositionX.GetValue(frame, targetEntityData),
					attributes.PositionY.GetValue(frame, targetEntityData),
					attributes.PositionZ.GetValue(frame, targetEntityData));
			}

			// This runs after the variable lookup, so positions read from variables are also
			// treated as local. Only X and Y pass through ToFPVector2 into LocalToWorldPoint.
			if (attributes.AddEntityTransformToPosition)
			{
				attributes.Position = MathUtils.LocalToWorldPoint(frame, targetEntityData.Entity, targetEntityData.Transform, attributes.Position.ToFPVector2()).ToFPVector3();
			}

			if (attributes.RotationSource == VFXVectorSource.EntityVariable)
			{
				attributes.Rotation = new FPVector3(
					attributes.RotationX.GetValue(frame, targetEntityData),
					attributes.RotationY.GetValue(frame, targetEntityData),
					attributes.RotationZ.GetValue(frame, targetEntityData));
			}

			// Both the physics body and the game entity lookups must succeed. The ground normal's
			// angle is converted to degrees and offset by -90. Flat ground with normal (0, 1)
			// gives Z 0, and a normal at 45 degrees gives -45. This replaces any Z taken from the
			// rotation source.
			if (attributes.UseGroundNormalRotation && EntityUtils.TryGetPhysicsBody(frame, targetEntityData.Entity, out var body) && EntityUtils.TryGetGameEntity(frame, targetEntityData.Entity, out var gameEntity))
			{
				var normal = body->GroundNormal;
				attributes.Rotation.Z = FPMath.Atan2(normal.Y, normal.X) * FP.Rad2Deg - 90;
			}

			frame.Events.PlayVFX(VFXID.Hash, targetEntityData.Entity, attributes);
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Stops by the same VFXID hash, but passes the entity index where PlayVFX passed the
			// entity.
			if (StopOnExit)
			{
				frame.Events.StopVFX(VFXID.Hash, targetEntityData.Entity.Index, StopAttributes);
			}
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}

	/// <summary>
	/// Starts a shake on the entity's VisualShake component, editing it if present and adding one
	/// otherwise. Exit can reset it.
	/// </summary>
	[Serializable]
	public unsafe class StartShake_Behaviour : StateBehaviour
	{
		public FP ShakeDuration;
		public FP ShakePower;
		public bool ShakeHorizontally;
		public bool ShakeVertically;
		public bool StopOnExit;


		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (EntityUtils.TryGetVisualShake(frame, targetEntityData.Entity, out var shakeData))
			{
				// ShakeDuration goes into ShakeFrames, and an existing shake is overwritten rather
				// than extended.
				shakeData->ShakeFrames = ShakeDuration;
				shakeData->ShakePower = ShakePower;
				shakeData->ShakeHorizontally = ShakeHorizontally;
				shakeData->ShakeVertically = ShakeVertically;
			}
			else
			{
				// With no VisualShake yet, a new component carrying the same settings and the
				// Entity field is set on the entity.
				var defaultShakeData = new VisualShake()
				{
					Entity = targetEntityData.Entity,
					ShakeFrames = ShakeDuration,
					ShakePower = ShakePower,
					ShakeHorizontally = ShakeHorizontally,
					ShakeVertically = ShakeVertically,
				};

				frame.Set(targetEntityData.Entity, defaultShakeData);
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Resets power and frames to zero instead of removing the component, so a later
			// StartShake takes the edit branch.
			if (StopOnExit && EntityUtils.TryGetVisualShake(frame, targetEntityData.Entity, out var shakeData))
			{
				shakeData->ShakeFrames = 0;
				shakeData->ShakePower = 0;
				shakeData->ShakeHorizontally = false;
				shakeData->ShakeVertically = false;
			}
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}

	/// <summary>
	/// Raises StopAllVFX for the entity index on execute and has no exit undo.
	/// </summary>
	[Serializable]
	public class StopAllVFX_Behaviour : StateBehaviour
	{
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			frame.Events.StopAllVFX(targetEntityData.Entity.Index);
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}

	/// <summary>
	/// Resets an existing VisualShake the same way StartShake_Behaviour's exit does. With no
	/// component, nothing happens.
	/// </summary>
	[Serializable]
	public unsafe class StopShake_Behaviour : StateBehaviour
	{
		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (EntityUtils.TryGetVisualShake(frame, targetEntityData.Entity, out var shakeData))
			{
				shakeData->ShakeFrames = 0;
				shakeData->ShakePower = 0;
				shakeData->ShakeHorizontally = false;
				shakeData->ShakeVertically = false;
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}

	/// <summary>
	/// Clears tint slots on execute: all four when StopAllTints is set, and in every case the slot
	/// named by CatetoryToStop.
	/// </summary>
	[Serializable]
	public unsafe class StopTint_Behaviour : StateBehaviour
	{
		public TintCategories CatetoryToStop;
		public bool StopAllTints;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (StopAllTints)
			{
				targetEntityData.GameEntity->ActiveEntityTint = 0;
				targetEntityData.GameEntity->ActiveGameplayTint = 0;
				targetEntityData.GameEntity->ActiveStatusTint = 0;
				targetEntityData.GameEntity->ActiveOverallTint = 0;
			}

			// Runs even after StopAllTints, clearing that slot a second time. A category outside
			// the four does nothing.
			switch (CatetoryToStop)
			{
				case TintCategories.Entity:
					targetEntityData.GameEntity->ActiveEntityTint = 0;
					break;
				case TintCategories.Gameplay:
					targetEntityData.GameEntity->ActiveGameplayTint = 0;
					break;
				case TintCategories.Status:
					targetEntityData.GameEntity->ActiveStatusTint = 0;
					break;
				case TintCategories.Overall:
					targetEntityData.GameEntity->ActiveOverallTint = 0;
					break;
				default:
					break;
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}

	/// <summary>
	/// Raises StopVFX for VFXID on the entity index at execute, not on exit.
	/// </summary>
	[Serializable]
	public class StopVFX_Behaviour : StateBehaviour
	{
		public HashString VFXID;
		public VFXStopAttributes StopAttributes;

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			frame.Events.StopVFX(VFXID.Hash, targetEntityData.Entity.Index, StopAttributes);
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}
}
