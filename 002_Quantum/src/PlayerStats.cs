/*
 * Per-player accolade statistics component with a fixed 128-byte layout of hit counters, flags, FP
 * frame timers and two pointers to frame-held lists of experience entries and received hits. The
 * pointers stay private behind QListPtr properties, which the other half of this partial struct
 * resolves against the frame. OnRemoved clears both pointers when the component goes away.
 */
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;
using System;
using System.Runtime.InteropServices;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe partial struct PlayerStats : IComponent {
    /// <summary>
    /// SIZE matches the layout: SuperSpeedCooldownFrames starts at 120 and is 8 bytes wide, ending
    /// at 128, so any new field must keep offsets, SIZE and ALIGNMENT consistent.
    /// </summary>
    public const Int32 SIZE = 128;
    public const Int32 ALIGNMENT = 8;
    [FieldOffset(72)]
    [Inspector.HideInInspector]
    public FP AliveTimer;
    [FieldOffset(80)]
    [Inspector.HideInInspector]
    public FP BigAirCooldownFrames;
    [FieldOffset(88)]
    [Inspector.HideInInspector]
    public FP BigAirFrames;
    [FieldOffset(0)]
    [Inspector.HideInInspector]
    public Int32 BombsHit;
    [FieldOffset(4)]
    [Inspector.HideInInspector]
    public Int32 CratesHit;
    [FieldOffset(64)]
    public EntityRef Entity;
    [FieldOffset(52)]
    [FramePrinter.PtrQList(typeof(ExperienceEventData))]
    private Ptr ExperienceEventDataListPtr;
    [FieldOffset(8)]
    [Inspector.HideInInspector]
    public Int32 FireBallsHit;
    [FieldOffset(12)]
    [Inspector.HideInInspector]
    public Int32 FreezeRaysHit;
    [FieldOffset(16)]
    [Inspector.HideInInspector]
    public Int32 GoldenHooksHit;
    [FieldOffset(56)]
    [Inspector.HideInInspector]
    [FramePrinter.PtrQList(typeof(HitEvent))]
    private Ptr HitHistoryPtr;
    [FieldOffset(20)]
    [Inspector.HideInInspector]
    public Int32 InvinciDrillsHit;
    [FieldOffset(40)]
    [Inspector.HideInInspector]
    public QBoolean IsNPC;
    [FieldOffset(24)]
    [Inspector.HideInInspector]
    public Int32 RegisteredGrappleSwingsInAir;
    [FieldOffset(28)]
    [Inspector.HideInInspector]
    public Int32 RocketsHit;
    [FieldOffset(32)]
    [Inspector.HideInInspector]
    public Int32 RoundsWon;
    [FieldOffset(36)]
    [Inspector.HideInInspector]
    public Int32 ShockWavesHit;
    [FieldOffset(96)]
    [Inspector.HideInInspector]
    public FP StillAliveCurrentTimer;
    /// <summary>
    /// Unlike the other timers, these two are visible in the inspector. The margin is the edge
    /// distance treated as near death, and StillAliveTimer is the value StillAliveCurrentTimer is
    /// reloaded from.
    /// </summary>
    [FieldOffset(104)]
    public FP StillAliveMargin;
    [FieldOffset(112)]
    public FP StillAliveTimer;
    [FieldOffset(120)]
    [Inspector.HideInInspector]
    public FP SuperSpeedCooldownFrames;
    [FieldOffset(44)]
    [Inspector.HideInInspector]
    public QBoolean TriggeredBigAir;
    [FieldOffset(48)]
    [Inspector.HideInInspector]
    public QBoolean TriggeredFloorIsLava;
    
    /// <summary>
    /// Each get wraps the stored Ptr in a new QListPtr and each set stores only the pointer, so the
    /// list lives in the frame and must be resolved with frame.TryResolveList before use.
    /// </summary>
    public QListPtr<ExperienceEventData> ExperienceEventDataList { get => new QListPtr<ExperienceEventData>(ExperienceEventDataListPtr); set => ExperienceEventDataListPtr = value.Ptr; }
    public QListPtr<HitEvent> HitHistory { get => new QListPtr<HitEvent>(HitHistoryPtr); set => HitHistoryPtr = value.Ptr; }
    
    public override Int32 GetHashCode() {
      unchecked {
        // The fold order is part of the result, so reordering or adding lines changes every hash.
        // The two pointers are hashed as raw values, not by list contents.
        var hash = 929;
        hash = hash * 31 + AliveTimer.GetHashCode();
        hash = hash * 31 + BigAirCooldownFrames.GetHashCode();
        hash = hash * 31 + BigAirFrames.GetHashCode();
        hash = hash * 31 + BombsHit.GetHashCode();
        hash = hash * 31 + CratesHit.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + ExperienceEventDataListPtr.GetHashCode();
        hash = hash * 31 + FireBallsHit.GetHashCode();
        hash = hash * 31 + FreezeRaysHit.GetHashCode();
        hash = hash * 31 + GoldenHooksHit.GetHashCode();
        hash = hash * 31 + HitHistoryPtr.GetHashCode();
        hash = hash * 31 + InvinciDrillsHit.GetHashCode();
        hash = hash * 31 + IsNPC.GetHashCode();
        hash = hash * 31 + RegisteredGrappleSwingsInAir.GetHashCode();
        hash = hash * 31 + RocketsHit.GetHashCode();
        hash = hash * 31 + RoundsWon.GetHashCode();
        hash = hash * 31 + ShockWavesHit.GetHashCode();
        hash = hash * 31 + StillAliveCurrentTimer.GetHashCode();
        hash = hash * 31 + StillAliveMargin.GetHashCode();
        hash = hash * 31 + StillAliveTimer.GetHashCode();
        hash = hash * 31 + SuperSpeedCooldownFrames.GetHashCode();
        hash = hash * 31 + TriggeredBigAir.GetHashCode();
        hash = hash * 31 + TriggeredFloorIsLava.GetHashCode();
        return hash;
      }
    }
    
    /// <summary>
    /// Only resets the two pointer fields to default. The frame and entity parameters are not used,
    /// and this method releases no list memory.
    /// </summary>
    public void ClearPointers(Frame f, EntityRef entity) {
      ExperienceEventDataListPtr = default;
      HitHistoryPtr = default;
    }
    
    /// <summary>
    /// The callback receives the component as a raw pointer, so ptr must point at a PlayerStats,
    /// and the FrameBase is cast to Frame to match ClearPointers.
    /// </summary>
    public static void OnRemoved(FrameBase frame, EntityRef entity, void* ptr) {
      var component = (PlayerStats*)ptr;
      component->ClearPointers((Frame) frame, entity);
    }
  }
}
