/*
 * Entity bookkeeping: flags for culling and pending destruction, a per-entity record pairing an
 * EntityRef with those flags, and a listener for prototype materialization.
 */
namespace Quantum {
  using System;
  using System.Runtime.InteropServices;
  using Core;

  [Flags]
  internal enum EntityFlags {
    NotCullable    = 1 << 0,
    DestroyPending = 1 << 1,
  }

  [StructLayout(LayoutKind.Explicit)]
  internal struct EntityInfo {
    /// <summary>
    /// The top bit marks an active slot, and VERSION_MASK keeps the lower 31 bits.
    /// </summary>
    public const Int32 ACTIVE_BIT   = 1 << 31;
    public const Int32 VERSION_MASK = ~ACTIVE_BIT;

    [FieldOffset(0)]
    public EntityRef Ref;
    [FieldOffset(8)]
    public EntityFlags Flags;
  }

  public interface IEntityPrototypeMaterializedListener {
    void OnEntityPrototypeMaterialized(FrameBase f, EntityRef entity, EntityPrototypeRef prototypeRef);
  }
}
