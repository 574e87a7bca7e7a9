/*
 * Base asset for a status effect applied to an entity. Apply and Remove first play the optional
 * apply or remove VFX event, then call the subclass hooks OnApply and OnRemove. OnUpdate is left
 * for the caller to drive. The serialized fields describe which effect types this one removes or
 * is blocked by, its duration and its lifetime rules; acting on them is left to other code.
 */
namespace Quantum {

	using System;
	using Photon.Deterministic;
	using Quantum.Inspector;

	[Serializable]
	public abstract class StatusEffectBase : AssetObject {

		#region public-attributes
		
		[HideInInspector]
		public EntityRef originEntity = EntityRef.None;

		[Tooltip("Removes these types of status when applied")]
		public HashString[] StatusEffectToRemoveByType;

		[Tooltip("If the status in the list is active in the entity, this status won't be applied")]
		public HashString[] BlockedByStatusEffectsByType;

		[Tooltip("If is not time based the status effect will persist until stopped externally")]
		public bool IsTimeBased = true;

		[HideInInspector]
		public bool PreserveOnCharacterSwap = true;
		
		public bool RemoveOnRespawn = true;
		
		#endregion

		#region unity-attributes

		[Header("VFX to reproduce when status effect is applied")]
		public HashString OnApplyVFXID;
		public VFXPlayAttributes OnApplyPlayAttributes;
		
		[Header("VFX to reproduce when status effect is removed")]
		public HashString OnRemoveVFXID;
		public VFXPlayAttributes OnRemovePlayAttributes;
		
		[Space(10)]
		
		[Tooltip("Indetifier of the status effect")]
		public HashString NameId;

		[DrawIf("IsTimeBased", 1, DrawIfCompareOperator.Equal, DrawIfHideType.DontDraw)]
		[Tooltip("How many frames the status effect will affect the character")]
		public FP BaseFrameDuration;

		[HideInInspector] public bool MashToReduceDuration = false;

		#endregion

		#region virtual-methods
		
		protected abstract void OnApply(Frame frame, EntityRef targetEntity);

		protected abstract void OnRemove(Frame frame, EntityRef targetEntity);

		public abstract void OnUpdate(Frame frame, EntityRef targetEntity);

		public virtual HashString GetStatusEffectType() {
			return StatusEffectType.Undefined;
		}

		public virtual void NotifyEvent(Frame frame, StatusEffectEvent eventType, EntityRef entity) {
		}

		#endregion

		#region public-methods
		
		/// <summary>
		/// By default this only calls OnApply. It does not replay the apply VFX or update
		/// originEntity, unlike Apply.
		/// </summary>
		public virtual void OnReApply(Frame frame, EntityRef targetEntity, StatusEffectBase statusEffect)
		{
			// Default behaviour
			this.OnApply(frame, targetEntity);
		}
		
		/// <summary>
		/// Order: store the origin, play the VFX if a hash is set, then run OnApply, so OnApply can
		/// read originEntity. A hash of 0 means no VFX.
		/// </summary>
		public void Apply(Frame frame, EntityRef targetEntity, EntityRef originEntity)
		{
			this.originEntity = originEntity;

			if (this.OnApplyVFXID.Hash != 0)
			{
				frame.Events.PlayVFX(this.OnApplyVFXID.Hash, targetEntity, this.OnApplyPlayAttributes);
			}
			
			OnApply(frame, targetEntity);
		}

		/// <summary>
		/// The remove VFX event is raised before OnRemove runs. A hash of 0 skips it.
		/// </summary>
		public void Remove(Frame frame, EntityRef targetEntity) {
			
			if (this.OnRemoveVFXID.Hash != 0) {
				frame.Events.PlayVFX(this.OnRemoveVFXID.Hash, targetEntity, this.OnRemovePlayAttributes);
			}
			
			OnRemove(frame, targetEntity);
		}
		#endregion
	}
}
