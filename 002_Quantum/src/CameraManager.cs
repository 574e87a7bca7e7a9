/*
 * Camera component that keeps CameraRect in step with its assigned camera data and moves its
 * Entity to the rect's centre. Update and ForceUpdate both do nothing when the camera is inactive
 * or either settings asset is missing. ForceUpdate also updates every CameraTarget first,
 * recomputes the rect in forced mode and raises an event with the result. CheckInitialSettings
 * supplies a fallback rect when no camera data is assigned. WorldToViewport and ViewportToWorld
 * convert points using Zoom and the rect's centre.
 */
using System;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Inspector;

namespace Quantum {
  using Core;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct CameraManager : IComponent {
    [FieldOffset(0)]
    public QBoolean Active;
    [FieldOffset(8)]
    public AssetRefCameraManagerData CameraManagerData;
    [FieldOffset(56)]
    [HideInInspector]
    public SimpleAABB CameraRect;
    [FieldOffset(24)]
    public EntityRef Entity;
    [FieldOffset(4)]
    public QBoolean ExcludeAsVisibilitySource;
    [FieldOffset(16)]
    public AssetRefGlobalCameraSettingsData GlobalSettingsData;
    [FieldOffset(40)]
    [HideInInspector]
    public FPVector2 LookAhead;
    [FieldOffset(32)]
    [HideInInspector]
    public FP Zoom;

    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 509;
        hash = hash * 31 + Active.GetHashCode();
        hash = hash * 31 + CameraManagerData.GetHashCode();
        hash = hash * 31 + CameraRect.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + ExcludeAsVisibilitySource.GetHashCode();
        hash = hash * 31 + GlobalSettingsData.GetHashCode();
        hash = hash * 31 + LookAhead.GetHashCode();
        hash = hash * 31 + Zoom.GetHashCode();
        return hash;
      }
    }
    
    /// <summary>
    /// Returns the first CameraManager the filter yields; false when none exists.
    /// </summary>
    public static bool TryFind(Frame frame, out CameraManager* cameraManager) {
      var filter = frame.Filter<CameraManager>();
      return filter.NextUnsafe(out var _, out cameraManager);
    }
    
     /// <summary>
     /// Fallback is a 30-by-30 square centred on the origin, from (-15, 15) to (15, -15); with data
     /// assigned, the rect is left unchanged.
     /// </summary>
     public void CheckInitialSettings(Frame frame) {
      // Settings not assigned, use default settings.
      if (!frame.TryFindAsset(CameraManagerData, out CameraManagerData cameraManagerData)) {
        CameraRect = new SimpleAABB(new FPVector2(-15, 15), new FPVector2(15, -15));
        Log.Error("No camera manager data has been assigned to the camera settings");
      }
    }
     
     
     /// <summary>
     /// Unlike ForceUpdate, this leaves camera targets alone and asks the data asset for a
     /// non-forced rect.
     /// </summary>
     public void Update(Frame frame) {
       if (!Active) return;
       if (frame.TryFindAsset(CameraManagerData, out CameraManagerData cameraManagerData) &&
          frame.TryFindAsset(GlobalSettingsData, out GlobalCameraSettingsData globalCameraSettingsData)) {
         // Update camera rect
         CameraRect = cameraManagerData.UpdateCameraRect(frame, globalCameraSettingsData, false);
         
         // Update entity position
         if (EntityUtils.TryGetTransform(frame, Entity, out var transform)) {
           transform->Position = CameraRect.Center;
         }
       }
     }
     
     public void ForceUpdate(Frame frame) {
       if (!Active) return;
       
       if (frame.TryFindAsset(CameraManagerData, out CameraManagerData cameraManagerData) &&
           frame.TryFindAsset(GlobalSettingsData, out GlobalCameraSettingsData globalCameraSettingsData)) {
         // Update camera targets behaviour
         var cameraTargetFilter = frame.Filter<CameraTarget>();
        // Targets are updated before the rect is recomputed, so the new rect is built from fresh
        // focus rects.
        while (cameraTargetFilter.NextUnsafe(out var cameraTargetEntity, out var cameraTargetComponent)) {
          cameraTargetComponent->Update(frame);
        }
         
         
         // Update camera rect
         CameraRect = cameraManagerData.UpdateCameraRect(frame, globalCameraSettingsData, true);
         
         // Update entity position
         if (EntityUtils.TryGetTransform(frame, Entity, out var transform)) {
           transform->Position = CameraRect.Center;
         } 
         
         // Raised only on the forced path, after the entity has been moved.
         frame.Events.OnCameraUpdateForced(CameraRect);
       }
     }
     
     /// <summary>
     /// Offsets by the centre and divides by Zoom; e.g. Zoom 2, centre X 10 and point X 14 give 7 -
     /// 5 = 2.
     /// </summary>
     public FPVector2 WorldToViewport(FPVector2 vector) {
       vector.X = (vector.X / Zoom) - (CameraRect.Center.X / Zoom);
       vector.Y = (vector.Y / Zoom) - (CameraRect.Center.Y / Zoom);
       return vector;
     }
     
     /// <summary>
     /// Inverse of WorldToViewport: with Zoom 2 and centre X 10, viewport X 2 maps back to 14.
     /// </summary>
     public FPVector2 ViewportToWorld(FPVector2 vector) {
       vector.X = (vector.X * Zoom) + CameraRect.Center.X;
       vector.Y = (vector.Y * Zoom) + CameraRect.Center.Y;
       return vector;
     }
  }
}
