/*
 * Drives an entity along a path of keyframes read from a TransformKeyFramesData asset.
 * CurrentFrame is a fractional cursor along that path. Each Update rounds the cursor to a keyframe
 * index. If a neighbouring keyframe exists in the current direction, it applies that keyframe's
 * rotation, moves the entity to a point interpolated toward the neighbour, and then moves the
 * cursor on. Otherwise LoopMode decides what happens at the end of the path. Nothing runs while
 * Active is false.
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
	public struct DynamicStageElement : Quantum.IComponent
	{
		[FieldOffset(4)]
		public QBoolean Active;
		[FieldOffset(8)]
		public QBoolean BackwardsMode;
		[FieldOffset(24)]
		public Photon.Deterministic.FP CurrentFrame;
		[FieldOffset(0)]
		public Quantum.LoopMode LoopMode;
		[FieldOffset(16)]
		public Quantum.AssetRefTransformKeyFramesData TransformKeyFramesData;

		public override Int32 GetHashCode() {
			unchecked { 
				var hash = 659;
				hash = hash * 31 + Active.GetHashCode();
				hash = hash * 31 + BackwardsMode.GetHashCode();
				hash = hash * 31 + CurrentFrame.GetHashCode();
				hash = hash * 31 + (Int32) LoopMode;
				hash = hash * 31 + TransformKeyFramesData.GetHashCode();
				return hash;
			}
		}

		/// <summary>
		/// Places the entity on keyframe 0 only when the component is active and the asset
		/// resolves, so the asset must hold at least one keyframe.
		/// </summary>
		public void OnInit(Frame frame, EntityRef entity)
		{
			if (Active == false) 
			{
				return;
			}
			
			if (frame.TryFindAsset(TransformKeyFramesData, out TransformKeyFramesData asset)) {
				PhysicsSystem.TeleportEntity(frame, entity, asset.TransformKeyFrames[0].Position, true);
			}
		}
		
		public unsafe void Update(Frame frame, EntityRef entity)
		{
			if (Active == false) 
			{
				return;
			}

			if (frame.TryFindAsset(TransformKeyFramesData, out TransformKeyFramesData asset) &&
			    EntityUtils.TryGetKinematicBody(frame, entity, out KinematicBody* kinematicBody)) 
			{
				// The rounded cursor is the keyframe the entity is leaving. The fractional
				// CurrentFrame is still used later to interpolate within the segment.
				int currentFrameNumber = FrameCountUtils.RoundFrame(this.CurrentFrame);
				// Moving forward needs index + 1 below Count. Moving backward needs index - 1 of
				// at least 0 and index below Count. With 5 keyframes going forward, index 3
				// continues because 4 < 5, but index 4 falls to the loop-mode branch. Going
				// backward, index 0 falls to the loop-mode branch.
				bool transformKeyFramesMultipleFrame = (currentFrameNumber - 1 > -1 && this.BackwardsMode == true && currentFrameNumber < asset.TransformKeyFrames.Count) ||
				                                       (this.BackwardsMode == false && currentFrameNumber + 1 < asset.TransformKeyFrames.Count);
				if (transformKeyFramesMultipleFrame) 
				{
					// Position is computed from the current cursor before UpdateCurrentFrame moves
					// it, so each tick places the entity for the cursor it started with.
					this.UpdateDynamicElementVelocity(frame, currentFrameNumber, asset, kinematicBody, entity);
					this.UpdateCurrentFrame(frame);
				}
				else 
				{
					this.UpdateTrasfromKeyframeLoopMode(frame, entity, currentFrameNumber, asset, kinematicBody);
				}
			}
		}

		/// <summary>
		/// Continous resets the cursor and jumps to the first keyframe, and it leaves velocity as
		/// it is. Once deactivates the element, zeroes velocity and pins the entity to the last
		/// keyframe. PingPong zeroes velocity, pins the entity to the end it reached and flips
		/// direction. It keeps the cursor, which then counts back down from that end.
		/// </summary>
		public unsafe void UpdateTrasfromKeyframeLoopMode(Frame frame, EntityRef entity, FP CurrentFrame, TransformKeyFramesData transformKeyFrames, KinematicBody* kinematicBody) 
		{
			switch (LoopMode) {
				case Quantum.LoopMode.Continous:
					this.CurrentFrame = 0;
					PhysicsSystem.TeleportEntity(frame, entity, transformKeyFrames.TransformKeyFrames[0].Position, true);
					break;
				case Quantum.LoopMode.Once:
					this.Active = false;
					kinematicBody->Velocity = FPVector2.Zero;
					PhysicsSystem.TeleportEntity(frame, entity, transformKeyFrames.TransformKeyFrames[transformKeyFrames.TransformKeyFrames.Count - 1].Position, true);
					this.CurrentFrame = 0;
					break;
				case Quantum.LoopMode.PingPong:
					kinematicBody->Velocity = FPVector2.Zero;
					if (BackwardsMode == false) {
						PhysicsSystem.TeleportEntity(frame, entity, transformKeyFrames.TransformKeyFrames[transformKeyFrames.TransformKeyFrames.Count - 1].Position, true);
					}
					else {
						PhysicsSystem.TeleportEntity(frame, entity, transformKeyFrames.TransformKeyFrames[0].Position, true);
					}

					BackwardsMode = !BackwardsMode;
					break;
			}
		}

		public void UpdateCurrentFrame(Frame frame) 
		{
			if (this.BackwardsMode == false) 
			{
				this.CurrentFrame = FrameCountUtils.UpdateFrameCounter(frame, this.CurrentFrame);
			}
			else 
			{
				// The backward countdown stops once the cursor rounds to 0, so the cursor does not
				// pass the first keyframe.
				if (FrameCountUtils.RoundFrame(CurrentFrame) != 0) 
				{
					this.CurrentFrame = FrameCountUtils.UpdateFrameCountdown(frame, this.CurrentFrame);
				}
			}
		}

		/// <summary>
		/// Rotation snaps to the current keyframe's angle, converted from degrees to radians, and
		/// is not interpolated. Only position is blended.
		/// </summary>
		public unsafe void UpdateDynamicElementVelocity(Frame frame, int currentframe, TransformKeyFramesData transformKeyFrames, KinematicBody* kinematicBody, EntityRef entity) 
		{
			if (EntityUtils.TryGetTransform(frame, entity, out Transform2D* transform)) 
			{
				transform->Rotation = transformKeyFrames.TransformKeyFrames[currentframe].Rotation * FP.Deg2Rad;	
			}
			
			if (!this.BackwardsMode) 
			{
				// With currentframe 2 and CurrentFrame 2.25, the factor is 0.25, so the entity is
				// a quarter of the way from keyframe 2 to keyframe 3.
				FP interpolationFactor = FPMath.InverseLerp(currentframe, currentframe + 1, CurrentFrame);
				FPVector2 lerpedPosition = FPVector2.Lerp(transformKeyFrames.TransformKeyFrames[currentframe].Position, transformKeyFrames.TransformKeyFrames[currentframe + 1].Position, interpolationFactor);
				PhysicsSystem.TeleportEntity(frame, entity, lerpedPosition, false);
			}
			else 
			{
				// Moving backward, currentframe 3 and CurrentFrame 2.75 give a factor of 0.25 from
				// keyframe 3 toward keyframe 2.
				FP interpolationFactor = FPMath.InverseLerp(currentframe, currentframe - 1, CurrentFrame);
				FPVector2 lerpedPosition = FPVector2.Lerp(transformKeyFrames.TransformKeyFrames[currentframe].Position, transformKeyFrames.TransformKeyFrames[currentframe - 1].Position, interpolationFactor);
				PhysicsSystem.TeleportEntity(frame, entity, lerpedPosition, false);
			}
		}
		
		/// <summary>
		/// Returns the existing component if there is one. Otherwise it adds a default component,
		/// which has Active false, and recurses once; the second call finds the component it just
		/// set.
		/// </summary>
		public static unsafe DynamicStageElement* GetComponent(Frame frame, CachedEntityData entityData) 
		{ 
			if (EntityUtils.TryGetDynamicStageElement(frame, entityData.Entity, out DynamicStageElement* dynamicStageElement)) 
			{ 
				return dynamicStageElement; 
			}
			
			frame.Set(entityData.Entity, new DynamicStageElement());
			return GetComponent(frame, entityData);
		}
	}
}
#pragma warning restore 0109
