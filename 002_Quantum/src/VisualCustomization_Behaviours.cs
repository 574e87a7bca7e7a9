/*
 * Behaviours that set per-entity object visibility and slot attachments, stored as lists on
 * GameEntity. On execute, each configured entry whose conditions pass is matched by its pair of
 * RigID and ObjectID or PropID hashes. A matching list element is updated in place; otherwise a
 * new one is appended. On exit the whole list is cleared, not only the entries this behaviour
 * wrote, and the slot behaviour also raises ClearSlots.
 */
namespace Quantum
{
	using Photon.Deterministic;
	using Quantum.Collections;
	using Quantum.Inspector;
	using System;

	/// <summary>
	/// Applies ObjectsVisibilityData to GameEntity.ObjectsVisibility. If that list cannot be
	/// resolved, nothing happens.
	/// </summary>
	[Serializable]
	public unsafe class UpdateObjectsVisibility_Behaviour : StateBehaviour
	{
		public RuntimeObjectVisibilityData[] ObjectsVisibilityData = new RuntimeObjectVisibilityData[0];

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (frame.TryResolveList(targetEntityData.GameEntity->ObjectsVisibility, out QList<ObjectVisibilityData> objectsVisibilityList))
			{
				for (int i = 0; i < ObjectsVisibilityData.Length; i++)
				{
					var runtimeObjectVisibilityData = ObjectsVisibilityData[i];
					// Entries without conditions always apply. With HasConditions set but an empty
					// array, EvaluateMultiple also returns true.
					if (runtimeObjectVisibilityData.HasConditions == false || AdvancedCondition.EvaluateMultiple(frame, targetEntityData, runtimeObjectVisibilityData.LogicalOperator, runtimeObjectVisibilityData.Conditions))
					{
						var isNew = true;
						// Linear search by both hashes, with GetPointer editing the stored element
						// in place. If two entries in the array share a pair, both apply in order,
						// so the later one's Visibility wins.
						for (int j = 0; j < objectsVisibilityList.Count; j++)
						{
							var currentObjectVisibility = objectsVisibilityList.GetPointer(j);
							if (currentObjectVisibility->RigIDHash == runtimeObjectVisibilityData.RigID.Hash && currentObjectVisibility->ObjectIDHash == runtimeObjectVisibilityData.ObjectID.Hash)
							{
								currentObjectVisibility->Visibility = runtimeObjectVisibilityData.Visibility;
								isNew = false;
								break;
							}
						}

						if (isNew)
						{
							var newObjectVisibility = new ObjectVisibilityData()
							{
								RigIDHash = runtimeObjectVisibilityData.RigID.Hash,
								ObjectIDHash = runtimeObjectVisibilityData.ObjectID.Hash,
								Visibility = runtimeObjectVisibilityData.Visibility
							};

							objectsVisibilityList.Add(newObjectVisibility);
						}
					}
				}
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// Clears every visibility entry, so values set before this state are not brought back.
			if (frame.TryResolveList(targetEntityData.GameEntity->ObjectsVisibility, out QList<ObjectVisibilityData> objectsVisibilityList))
			{
				objectsVisibilityList.Clear();
			}
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}

	/// <summary>
	/// Authoring entry for one object's visibility. LogicalOperator and Conditions are read only
	/// when HasConditions is set, which also drives their DrawIf.
	/// </summary>
	[Serializable]
	public class RuntimeObjectVisibilityData
	{
		public HashString RigID;
		public HashString ObjectID;
		public bool Visibility;
		public bool HasConditions;
		[DrawIf(nameof(HasConditions), 1, DrawIfCompareOperator.Equal, (DrawIfHideType)3)]
		public AdvancedConditionLogicalOperator LogicalOperator;
		[DrawIf(nameof(HasConditions), 1, DrawIfCompareOperator.Equal, (DrawIfHideType)3)]
		public AdvancedCondition[] Conditions = new AdvancedCondition[0];
	}

	/// <summary>
	/// Same match-or-append update as the visibility behaviour, applied to
	/// GameEntity.SlotAttachments, keyed by rig and prop hashes and writing Slot.
	/// </summary>
	[Serializable]
	public unsafe class UpdateSlotsAttachment_Behaviour : StateBehaviour
	{
		public RuntimeSlotAttachmentData[] SlotAttachmentsData = new RuntimeSlotAttachmentData[0];

		protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
		}

		protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			if (frame.TryResolveList(targetEntityData.GameEntity->SlotAttachments, out QList<SlotAttachmentData> slotAttachmentsList))
			{
				for (int i = 0; i < SlotAttachmentsData.Length; i++)
				{
					var runtimeSlotAttachmentData = SlotAttachmentsData[i];
					if (runtimeSlotAttachmentData.HasConditions == false || AdvancedCondition.EvaluateMultiple(frame, targetEntityData, runtimeSlotAttachmentData.LogicalOperator, runtimeSlotAttachmentData.Conditions))
					{
						var isNew = true;
						for (int j = 0; j < slotAttachmentsList.Count; j++)
						{
							var currentSlotAttachment = slotAttachmentsList.GetPointer(j);
							// A matching RigID and PropID pair gets its Slot overwritten, and only
							// the first match is updated before the break.
							if (currentSlotAttachment->RigIDHash == runtimeSlotAttachmentData.RigID.Hash && currentSlotAttachment->PropIDHash == runtimeSlotAttachmentData.PropID.Hash)
							{
								currentSlotAttachment->Slot = runtimeSlotAttachmentData.Slot;
								isNew = false;
								break;
							}
						}

						if (isNew)
						{
							var newSlotAttachment = new SlotAttachmentData()
							{
								RigIDHash = runtimeSlotAttachmentData.RigID.Hash,
								PropIDHash = runtimeSlotAttachmentData.PropID.Hash,
								Slot = runtimeSlotAttachmentData.Slot
							};

							slotAttachmentsList.Add(newSlotAttachment);
						}
					}
				}
			}
		}

		protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
		{
			// The list is cleared only if it resolves, but ClearSlots is raised for the entity
			// index either way.
			if (frame.TryResolveList(targetEntityData.GameEntity->SlotAttachments, out QList<SlotAttachmentData> slotAttachmentsList))
			{
				slotAttachmentsList.Clear();
			}

			frame.Events.ClearSlots(targetEntityData.Entity.Index);
		}

		protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
		{
		}
	}

	/// <summary>
	/// Authoring entry that moves one prop to a TargetSlot, with the same optional condition gate
	/// as RuntimeObjectVisibilityData.
	/// </summary>
	[Serializable]
	public class RuntimeSlotAttachmentData
	{
		public HashString RigID;
		public HashString PropID;
		public TargetSlot Slot;
		public bool HasConditions;
		[DrawIf(nameof(HasConditions), 1, DrawIfCompareOperator.Equal, (DrawIfHideType)3)]
		public AdvancedConditionLogicalOperator LogicalOperator;
		[DrawIf(nameof(HasConditions), 1, DrawIfCompareOperator.Equal, (DrawIfHideType)3)]
		public AdvancedCondition[] Conditions = new AdvancedCondition[0];
	}
}
