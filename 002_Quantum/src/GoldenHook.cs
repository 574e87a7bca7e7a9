/*
 * Holds per-entity state for a hooking behaviour: whether something is hooked, the hooking and
 * target entities, the last direction, and fixed-point counters for frames spent without a target
 * and pull frames left. It carries no logic beyond its hash.
 */
using System;
using Photon.Deterministic;
using System.Runtime.InteropServices;

// DO NOT MODIFY THIS FILE. IT IS AUTO-GENERATED.

#pragma warning disable CS1591
namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct GoldenHook : IComponent {
    [FieldOffset(8)]
    public EntityRef Entity;
    [FieldOffset(24)]
    public FP FramesWithoutTarget;
    [FieldOffset(0)]
    public QBoolean Hooked;
    [FieldOffset(40)]
    public FPVector2 LastDirection;
    [FieldOffset(32)]
    public FP PullFramesCountdown;
    [FieldOffset(16)]
    public EntityRef TargetEntity;
    /// <summary>
    /// Seed 757 with factor 31, folding in all six fields in declaration order.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 757;
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + FramesWithoutTarget.GetHashCode();
        hash = hash * 31 + Hooked.GetHashCode();
        hash = hash * 31 + LastDirection.GetHashCode();
        hash = hash * 31 + PullFramesCountdown.GetHashCode();
        hash = hash * 31 + TargetEntity.GetHashCode();
        return hash;
      }
    }
  }
}
#pragma warning restore CS1591
