/*
 * Tracks an entity's grab on a stage edge. Initialize marks the component active and records its
 * owning entity. StartEdgeGrab links the grab both ways: this component stores the edge entity,
 * and the edge's GrabbedEntity stores the owner. It then sends the owner's state machine the
 * edge-grab state taken from its GameEntityData. StopEdgeGrab clears the edge's back-link and arms
 * a cooldown from that same data. Both query methods fall back to defaults when no edge is held.
 */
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
	public struct EdgeGrab : Quantum.IComponent

	{
		[FieldOffset(4)]
		public QBoolean Active;
		[FieldOffset(64)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public Quantum.SimpleAABB CurrentRect;
		[FieldOffset(16)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public Quantum.EntityRef EdgeEntity;
		[FieldOffset(0)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public Quantum.EdgeGrabCondition EdgeGrabCondition;
		[FieldOffset(32)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public Photon.Deterministic.FP EdgeGrabCooldown;
		[FieldOffset(48)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public Photon.Deterministic.FPVector2 EdgeHook;
		/// <summary>
		/// The owning entity, set by Initialize. It is written into and compared against the edge's
		/// GrabbedEntity, so it must be set before any grab starts.
		/// </summary>
		[FieldOffset(24)]
		public Quantum.EntityRef Entity;
		[FieldOffset(40)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public Photon.Deterministic.FP GrabConditionVelocity;
		[FieldOffset(8)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public QBoolean Interpolate;
		[FieldOffset(96)]
		[Quantum.Inspector.HideInInspectorAttribute()]
		public Quantum.SimpleAABB PreviousRect;

		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 661;
				hash = hash * 31 + Active.GetHashCode();
				hash = hash * 31 + CurrentRect.GetHashCode();
				hash = hash * 31 + EdgeEntity.GetHashCode();
				hash = hash * 31 + (Int32) EdgeGrabCondition;
				hash = hash * 31 + EdgeGrabCooldown.GetHashCode();
				hash = hash * 31 + EdgeHook.GetHashCode();
				hash = hash * 31 + Entity.GetHashCode();
				hash = hash * 31 + GrabConditionVelocity.GetHashCode();
				hash = hash * 31 + Interpolate.GetHashCode();
				hash = hash * 31 + PreviousRect.GetHashCode();
				return hash;
			}
		}



		internal void Initialize(Frame frame, EntityRef entity) {
			Active = true;
			Entity = entity;
		}

		/// <summary>
		/// Requires a valid Edge pointer in the request. The two-way link is made first. The state
		/// notification is skipped, while the link stays in place, if the game entity, its data or
		/// its state machine cannot be found. The out flags from the notification are discarded.
		/// </summary>
		internal unsafe void StartEdgeGrab(Frame frame, EdgeGrabRequest edgeGrabRequest) {
			EdgeEntity = edgeGrabRequest.EdgeEntity;
			edgeGrabRequest.Edge->GrabbedEntity = Entity;
			
			if (EntityUtils.TryGetGameEntity(frame, Entity, out GameEntity* gameEntity) &&
			    frame.TryFindAsset(gameEntity->GameEntityData, out GameEntityData gameEntityData) &&
			    EntityUtils.TryGetStateMachine(frame, Entity, out StateMachine* stateMachine)) 
			{
				stateMachine->NotifyStateEvent(frame, 
					gameEntityData.EdgeGrabNotificationMode, 
					gameEntityData.EdgeGrabState.Hash, out bool changedToPreviousState, out bool changedState);
			}
		}

		internal unsafe void StopEdgeGrab(Frame frame) {
			
			// The back-link is cleared only while it still names this entity, so stopping never
			// removes a link the edge holds for another entity.
			if (EdgeEntity != EntityRef.None &&
			    EntityUtils.TryGetStageEdge(frame, EdgeEntity, out StageEdge* edge) &&
			    edge->GrabbedEntity == Entity) 
			{
				edge->GrabbedEntity = EntityRef.None;
			}
			
			if (EntityUtils.TryGetGameEntity(frame, Entity, out GameEntity* gameEntity) && 
			    frame.TryFindAsset(gameEntity->GameEntityData, out GameEntityData gameEntityData))
			{
				// If the game entity data cannot be found, the cooldown keeps its previous value.
				this.EdgeGrabCooldown = gameEntityData.EdgeGrabCooldownFrames;
			}
			
			// The edge is forgotten even when the edge entity no longer has a StageEdge component.
			EdgeEntity = EntityRef.None;
		}

		/// <summary>
		/// Needs both a StageEdge and a Transform2D on the edge entity. If either is missing, the
		/// result is the zero vector, which looks the same as an edge placed at the origin.
		/// </summary>
		internal unsafe FPVector2 GrabbedEdgePosition(Frame frame) {
			FPVector2 position = FPVector2.Zero;
			if (EdgeEntity != EntityRef.None && 
			    EntityUtils.TryGetStageEdge(frame, EdgeEntity, out StageEdge* edge) &&
			    EntityUtils.TryGetTransform(frame, EdgeEntity, out Transform2D* transform)) 
			{
				position = transform->Position;
			}

			return position;
		}

		internal unsafe EdgeSide GrabbedEdgeSide(Frame frame) {
			if (EdgeEntity != EntityRef.None && EntityUtils.TryGetStageEdge(frame, EdgeEntity, out StageEdge* edge)) 
			{
				return edge->EdgeSide;
			}
			// With no edge held, or an edge that lacks StageEdge, the result is Left.
			return EdgeSide.Left;
		}
	}
}
#pragma warning restore 0109
