/*
 * Holds the state of a hazard-race game mode on one entity. It keeps timers for hazards and their
 * warning, a spawn amount, an item cooldown, a spawn direction with a flag, and a frame-owned list
 * of entities used as hazard spawn areas. The list is the only field held by handle, so OnRemoved
 * resets only that handle.
 */
using System;
using Photon.Deterministic;
using System.Runtime.InteropServices;

// DO NOT MODIFY THIS FILE. IT IS AUTO-GENERATED.

#pragma warning disable CS1591
namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct HazardsRaceGameModeManager : IComponent {
    [FieldOffset(16)]
    public FP AmountOfHazardsToSpawn;
    [FieldOffset(24)]
    public FP CurrentHazardsTimer;
    [FieldOffset(12)]
    [FramePrinter.PtrQListAttribute(typeof(EntityRef))]
    private Ptr HazardSpawnAreaListPtr;
    /// <summary>
    /// Wraps the raw handle for typed access. Assigning it stores only the new handle; the list
    /// itself stays in frame memory.
    /// </summary>
    public Quantum.Collections.QListPtr<EntityRef> HazardSpawnAreaList { get => new Quantum.Collections.QListPtr<EntityRef>(HazardSpawnAreaListPtr); set => HazardSpawnAreaListPtr = value.Ptr; }
    [FieldOffset(4)]
    public QBoolean HazardsWarningActive;
    [FieldOffset(32)]
    public FP HazardsWarningTimer;
    [FieldOffset(40)]
    public FP ItemSpawnCooldown;
    [FieldOffset(48)]
    [Quantum.Inspector.HideInInspectorAttribute]
    public FP RandomHazardIndex;
    [FieldOffset(0)]
    public HazardSpawnDirection SpawnDirection;
    [FieldOffset(8)]
    public QBoolean SpawnDirectionSet;
    /// <summary>
    /// Seed 769 with factor 31. The list contributes its handle, not its entries, and the enum is
    /// folded in as an integer.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 769;
        hash = hash * 31 + AmountOfHazardsToSpawn.GetHashCode();
        hash = hash * 31 + CurrentHazardsTimer.GetHashCode();
        hash = hash * 31 + HazardSpawnAreaListPtr.GetHashCode();
        hash = hash * 31 + HazardsWarningActive.GetHashCode();
        hash = hash * 31 + HazardsWarningTimer.GetHashCode();
        hash = hash * 31 + ItemSpawnCooldown.GetHashCode();
        hash = hash * 31 + RandomHazardIndex.GetHashCode();
        hash = hash * 31 + (Int32)SpawnDirection;
        hash = hash * 31 + SpawnDirectionSet.GetHashCode();
        return hash;
      }
    }
    public void ClearPointers(Quantum.Frame f, EntityRef entity) {
      HazardSpawnAreaListPtr = default;
    }
    /// <summary>
    /// Removal callback: casts the untyped pointer to this component and resets the list handle.
    /// </summary>
    public unsafe static void OnRemoved(Quantum.Core.FrameBase frame, EntityRef entity, void* ptr) {
      HazardsRaceGameModeManager* p = (HazardsRaceGameModeManager*)ptr;
      p->ClearPointers((Frame)frame, entity);
    }
  }
}
#pragma warning restore CS1591
