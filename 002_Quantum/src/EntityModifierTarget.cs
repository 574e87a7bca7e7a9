/*
 * Keeps, on a target entity, two frame-heap lists of modifier entities and the combined product of
 * each list's factors. Add and Remove change a list only when the entity is absent or present, and
 * recompute the product only after a change. Recomputing starts every factor at 1 and multiplies
 * in each listed entity that still carries the matching component. The scale product is pushed to
 * the target's GameEntity; the physics product is only stored here.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Quantum.Core;
using Quantum.Collections;
using static Quantum.BitUtils;
using Photon.Deterministic;
using Photon.Analyzer;
using System;
using Quantum.Inspector;
using static Quantum.Collections.QuantumCollectionUtils;
#pragma warning disable 0109

namespace Quantum
{
	[StructLayout(LayoutKind.Explicit)]
	public struct EntityModifierTarget : Quantum.IComponent

	{
		[FieldOffset(8)]
		public Quantum.EntityRef Entity;
		[FieldOffset(16)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public Quantum.EntityModifierInfo EntityModifier;
		[FieldOffset(0)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		[FramePrinter.PtrQListAttribute(typeof(EntityRef))]
		private Quantum.Ptr EntityModifiersPtr;
		[FieldOffset(32)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public Quantum.PhysicsModifierInfo PhysicsModifier;
		[FieldOffset(4)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		[FramePrinter.PtrQListAttribute(typeof(EntityRef))]
		private Quantum.Ptr PhysicsModifiersPtr;

		public QListPtr<Quantum.EntityRef> EntityModifiers {
			get => new QListPtr<Quantum.EntityRef>(EntityModifiersPtr);
			set => EntityModifiersPtr = value.Ptr;
		}
		public QListPtr<Quantum.EntityRef> PhysicsModifiers {
			get => new QListPtr<Quantum.EntityRef>(PhysicsModifiersPtr);
			set => PhysicsModifiersPtr = value.Ptr;
		}

		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 691;
				hash = hash * 31 + Entity.GetHashCode();
				hash = hash * 31 + EntityModifier.GetHashCode();
				hash = hash * 31 + EntityModifiersPtr.GetHashCode();
				hash = hash * 31 + PhysicsModifier.GetHashCode();
				hash = hash * 31 + PhysicsModifiersPtr.GetHashCode();
				return hash;
			}
		}
		public void ClearPointers(Frame f, EntityRef entity) {
			EntityModifiersPtr = default;
			PhysicsModifiersPtr = default;
		}
		unsafe public static void OnRemoved(Quantum.Core.FrameBase frame, EntityRef entity, void* ptr) {
			var p = (EntityModifierTarget*) ptr;
			p->ClearPointers((Frame) frame, entity);
		}


		public void AddEntityModifier(Frame frame, EntityRef entityModifierEntity)
		{
			// If the list handle does not resolve, nothing is added and the cached multipliers
			// stay as they were.
			if(frame.TryResolveList(EntityModifiers, out QList<EntityRef> listOfEntityModifiers)) 
			{
				// The presence check keeps each modifier in the list at most once, so its factor
				// is never applied twice.
				if(listOfEntityModifiers.IndexOf(entityModifierEntity) == -1) 
				{
					listOfEntityModifiers.Add(entityModifierEntity);
					this.UpdateEntityModifierMultipliers(frame, ref listOfEntityModifiers);
				}
			}
		}
	
		public void RemoveEntityModifier(Frame frame, EntityRef entityModifierEntity)
		{
			if(frame.TryResolveList(EntityModifiers, out QList<EntityRef> listOfEntityModifiers)) 
			{
				if(listOfEntityModifiers.IndexOf(entityModifierEntity) != -1) 
				{
					// Remove takes out a single entry, which is enough because Add never stores
					// duplicates.
					listOfEntityModifiers.Remove(entityModifierEntity);
					this.UpdateEntityModifierMultipliers(frame, ref listOfEntityModifiers);
				}
			}
		}
		public void AddPhysicsModifier(Frame frame, EntityRef physicsModifierEntity)
		{
			if(frame.TryResolveList(PhysicsModifiers, out QList<EntityRef> listOfPhysicsModifiers)) 
			{
				if(listOfPhysicsModifiers.IndexOf(physicsModifierEntity) == -1) 
				{
					listOfPhysicsModifiers.Add(physicsModifierEntity);
					UpdatePhysicsMultipliers(frame, ref listOfPhysicsModifiers);
				}
			}
		}
	
		public void RemovePhysicsModifier(Frame frame, EntityRef physicsModifierEntity)
		{
			if(frame.TryResolveList(PhysicsModifiers, out QList<EntityRef> listOfPhysicsModifiers)) 
			{
				if(listOfPhysicsModifiers.IndexOf(physicsModifierEntity) != -1) 
				{
					listOfPhysicsModifiers.Remove(physicsModifierEntity);
					UpdatePhysicsMultipliers(frame, ref listOfPhysicsModifiers);
				}
			}
		}
		/// <summary>
		/// Rebuilds the product from scratch rather than adjusting it. For example, scale factors 2
		/// and 0.5 give 1, and speed factors 1.5 and 2 give 3. An empty list yields 1 for both.
		/// Entries whose entity lacks EntityModifier are skipped.
		/// </summary>
		public unsafe void UpdateEntityModifierMultipliers(Frame frame, ref QList<EntityRef> entityModifiers)
		{
			this.EntityModifier = new EntityModifierInfo() { ScaleMultiplier = FP._1, SpeedMultiplier = FP._1 };

			int listCount = entityModifiers.Count;
			for (int i = 0; i < listCount; i++) 
			{
				if(EntityUtils.TryGetEntityModifier(frame, entityModifiers[i], out EntityModifier* entity)) 
				{
					this.EntityModifier.ScaleMultiplier *= entity->ModifierInfo.ScaleMultiplier;
					this.EntityModifier.SpeedMultiplier *= entity->ModifierInfo.SpeedMultiplier;
				}
			}

			if (EntityUtils.TryGetGameEntity(frame, this.Entity, out GameEntity* gameEntity)) 
			{
				// The target's GameEntity.Scale is overwritten with the product. If the target has
				// no GameEntity, the product is only cached.
				gameEntity->Scale = this.EntityModifier.ScaleMultiplier;
			}
		}

		/// <summary>
		/// Works like the entity-modifier rebuild for four factors. For example, gravity factors
		/// 0.5 and 0.5 give 0.25. The result is stored but not applied to anything here.
		/// </summary>
		public unsafe void UpdatePhysicsMultipliers(Frame frame, ref QList<EntityRef> physicsModifiers)
		{
			this.PhysicsModifier = new PhysicsModifierInfo() { GravityMultiplier = FP._1, AccelerationMultiplier = FP._1, DecelerationMultiplier = FP._1, VelocityMultiplier = FP._1 };

			int listCount = physicsModifiers.Count;
			for (int i = 0; i < listCount; i++) 
			{
				if (EntityUtils.TryGetPhysicsModifier(frame, physicsModifiers[i], out PhysicsModifier* modifier)) 
				{
					this.PhysicsModifier.GravityMultiplier *= modifier->ModifierInfo.GravityMultiplier;
					this.PhysicsModifier.AccelerationMultiplier *= modifier->ModifierInfo.AccelerationMultiplier;
					this.PhysicsModifier.DecelerationMultiplier *= modifier->ModifierInfo.DecelerationMultiplier;
					this.PhysicsModifier.VelocityMultiplier *= modifier->ModifierInfo.VelocityMultiplier;
				}
			}
		}
	}
}
#pragma warning restore 0109
