/*
 * Camera target component that keeps a focus rectangle around an entity. OnInit sets scale 1 and
 * centres the rect on the entity. Update moves the rect toward a point ahead of a facing entity,
 * or onto any other entity, with optional easing. UpdateFocusPosition rebuilds the rect around the
 * new centre from BaseFocusRect's size times the scale. GetValue and SetValue expose Active and
 * Visible as numbers.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;

namespace Quantum {
  using Core;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct CameraTarget : IComponent {
    [FieldOffset(0)]
    public QBoolean Active;
    [FieldOffset(56)]
    public SimpleAABB BaseFocusRect;
    [FieldOffset(16)]
    public EntityRef Entity;
    [FieldOffset(88)]
    [HideInInspector]
    public SimpleAABB FocusRect;
    [FieldOffset(24)]
    public FP ForwardDistance;
    [FieldOffset(32)]
    public FP ForwardInterpolationSpeed;
    [FieldOffset(4)]
    public QBoolean InterpolatePosition;
    [FieldOffset(40)]
    [HideInInspector]
    public FP Scale;
    [FieldOffset(48)]
    public FP VerticalOffset;
    /// <summary>
    /// Heap pointer to a list of viewer indexes; OnRemoved resets it.
    /// </summary>
    [FramePrinter.PtrQList(typeof(Int32))]
    [FieldOffset(12)]
    private Ptr ViewerIndexesPtr;
    [FieldOffset(8)]
    public QBoolean Visible;

    public QListPtr<Int32> ViewerIndexes {
      get => new QListPtr<Int32>(ViewerIndexesPtr);
      set => ViewerIndexesPtr = value.Ptr;
    }
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 521;
        hash = hash * 31 + Active.GetHashCode();
        hash = hash * 31 + BaseFocusRect.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + FocusRect.GetHashCode();
        hash = hash * 31 + ForwardDistance.GetHashCode();
        hash = hash * 31 + ForwardInterpolationSpeed.GetHashCode();
        hash = hash * 31 + InterpolatePosition.GetHashCode();
        hash = hash * 31 + Scale.GetHashCode();
        hash = hash * 31 + VerticalOffset.GetHashCode();
        hash = hash * 31 + ViewerIndexesPtr.GetHashCode();
        hash = hash * 31 + Visible.GetHashCode();
        return hash;
      }
    }
    
    /// <summary>
    /// Colour of the debug rectangle drawn in the editor.
    /// </summary>
    private static ColorRGBA CameraTargetColor = new ColorRGBA(68, 244, 127, 255);

    public void ClearPointers(Frame f, EntityRef entity) {
      ViewerIndexesPtr = default;
    }

    public static void OnRemoved(FrameBase frame,  EntityRef entity, void* ptr) {
       var p = (CameraTarget*)ptr;
       p->ClearPointers((Frame)frame, entity);
    }
    
    /// <summary>
    /// Scale must start at 1 before the first Update eases it toward the entity's scale.
    /// </summary>
    public unsafe void OnInit(Frame frame, EntityRef entity) {
      Scale = 1;
      if (EntityUtils.TryGetTransform(frame, entity, out var entityTransform)) {
        UpdateFocusPosition(frame, entityTransform->Position, 1);
      }
    }

     public unsafe void Update (Frame frame) {
      if (!Active) return;
      // The frame time step scales every easing factor below.
      FP deltaTime = GameTimeManager.DeltaTime(frame);
      
      if (EntityUtils.TryGetTransform(frame, Entity, out var entityTransform)) {
        if (EntityUtils.TryGetGameEntity(frame, Entity, out var entity)) {
          // Entity has a facing direction (Player)
          
          // Update the focus position
          // Calculate the offset of Forward distance, using facing direction
          var forwardOffset = new FPVector2(-entity->FacingDirection, 0) * ForwardDistance;
          
          // Offset the center position from the entity position by the forward offset and the scaled vertical offset
          var centerPos = entityTransform->Position - forwardOffset;
          // The vertical offset grows with the entity's scale; e.g. position (10, 3), facing 1,
          // ForwardDistance 4, VerticalOffset 2 and scale 1 give (14, 5).
          centerPos.Y = entityTransform->Position.Y + VerticalOffset * entity->Scale;
          // The target point is clamped into the current focus rect, so the new centre stays
          // inside the old rect.
          centerPos = ClampWithinAABB(centerPos);
          
          FPVector2 finalPosition = FPVector2.Zero;
          // Any vertical difference at all doubles the easing rate; only an exactly equal Y uses
          // the normal rate.
          if (InterpolatePosition) {
            // Check if target is going up or down
            if (FocusRect.Center.Y > centerPos.Y || FocusRect.Center.Y < centerPos.Y) {
              // Target moving up or down, increase speed
              finalPosition = FPVector2.Lerp(FocusRect.Center,  centerPos, (deltaTime * (ForwardInterpolationSpeed *2)));
            } else {
              // Target moving horizontal, stay at normal speed
              finalPosition = FPVector2.Lerp(FocusRect.Center,  centerPos, (deltaTime * ForwardInterpolationSpeed));
            }
            
            // Scale eases at half the forward rate toward the entity's scale.
            Scale = FPMath.Lerp(Scale, entity->Scale, (deltaTime * ForwardInterpolationSpeed / 2));
            
            UpdateFocusPosition(frame, finalPosition, Scale);
          } else {
            // Without easing, the rect snaps to the entity with the vertical offset, with no
            // forward offset and no clamp.
            finalPosition = entityTransform->Position;
            finalPosition.Y =  entityTransform->Position.Y + VerticalOffset * entity->Scale;
            UpdateFocusPosition(frame, finalPosition, entity->Scale);
          }
        } else {
          // Entities with no GameEntity get no offsets and a fixed scale of 1.
          if (InterpolatePosition) {
            // Object with no dynamic focus (Enemies)
          var finalPosition = FPVector2.Lerp(FocusRect.Center,  entityTransform->Position, deltaTime * ForwardInterpolationSpeed);
          UpdateFocusPosition(frame, finalPosition, 1);
          } else {
            UpdateFocusPosition(frame, entityTransform->Position, 1);
          }
        }
      }
    }
     
     /// <summary>
     /// Clamps each axis independently between the focus rect's bottom-left and top-right corners.
     /// </summary>
     public FPVector2 ClampWithinAABB(FPVector2 position) {
       var bl = FocusRect.BottomLeft;
       var tr = FocusRect.TopRight;
       
       position.X = FPMath.Clamp(position.X, bl.X, tr.X);
       position.Y = FPMath.Clamp(position.Y, bl.Y, tr.Y);
       return position;
     }
     
    /// <summary>
    /// Only BaseFocusRect's size is used, not its position; e.g. corners (-4, 3) and (4, -3) at
    /// scale 2 give a half vector of (-8, 6) around the new centre.
    /// </summary>
    public void UpdateFocusPosition(Frame frame, FPVector2 InterpolatedCenterPosition, FP scale) {
      // Define the big rectangle (Focus Rect)
      var halfScaledVector = (BaseFocusRect.TopLeft * scale - BaseFocusRect.BottomRight * scale) / 2;
      FocusRect.TopLeft = InterpolatedCenterPosition + halfScaledVector;
      FocusRect.BottomRight = InterpolatedCenterPosition - halfScaledVector;
      
      // The debug rectangle event is raised only in editor runs.
      if (frame.RuntimeConfig.IsEditor) {
        frame.Events.DrawDebugAABB(FocusRect, CameraTargetColor);
      }
    }
    
    /// <summary>
    /// Booleans come back as 1 or 0; any other variable reads as 0.
    /// </summary>
    public  FP GetValue(Frame frame, CameraTargetVariable variable) {
      switch (variable) {
        case CameraTargetVariable.Active:
          return Active ? 1 : 0;
        case CameraTargetVariable.Visible:
          return Visible ? 1 : 0;
      }

      return 0;
    }

    /// <summary>
    /// Any variable other than Active or Visible is ignored.
    /// </summary>
    public void SetValue(Frame frame, CameraTargetVariable variable, FP value) {
      switch (variable) {
        case CameraTargetVariable.Active:
          Active = value.ToBoolean();
          break;
        case CameraTargetVariable.Visible:
          Visible = value.ToBoolean();
          break;
      }
    }
  }
}
