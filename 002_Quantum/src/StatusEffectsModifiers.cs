/*
 * Holds, for damage, knockback and scale, an attribute value plus a frame-heap list of modifiers,
 * together with the owning entity and the scale captured at initialization. The lists are exposed
 * through typed wrappers over stored pointers, and removal only zeroes those pointers.
 * OriginalScale is set only by Init, and only when the entity has a GameEntity.
 */
using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Collections;
using Quantum.Core;

namespace Quantum 
{
  [StructLayout(LayoutKind.Explicit)]
  public struct StatusEffectsModifiers : IComponent {
    [FieldOffset(0)]
    [FramePrinter.PtrQList(typeof(StatusEffectAttributeModifier))]
    private Ptr DamageModifiersPtr;
    [FieldOffset(4)]
    [FramePrinter.PtrQList(typeof(StatusEffectAttributeModifier))]
    private Ptr KnockbackModifiersPtr;
    [FieldOffset(8)]
    [FramePrinter.PtrQList(typeof(StatusEffectAttributeModifier))]
    private Ptr ScaleModifiersPtr;
    [FieldOffset(16)]
    public EntityRef Entity;
    /// <summary>
    /// Scale read from the GameEntity during Init; it keeps its previous value when the entity has
    /// no GameEntity.
    /// </summary>
    [FieldOffset(24)]
    public FP OriginalScale;
    [FieldOffset(32)]
    public StatusEffectAttribute DamageAttribute;
    [FieldOffset(56)]
    public StatusEffectAttribute KnockbackAttribute;
    [FieldOffset(80)]
    public StatusEffectAttribute ScaleAttribute;
    /// <summary>
    /// Each get wraps the stored pointer in a new handle, and each set keeps only the handle's
    /// pointer.
    /// </summary>
    public QListPtr<StatusEffectAttributeModifier> DamageModifiers
    {
      get => new QListPtr<StatusEffectAttributeModifier>(DamageModifiersPtr);
      set => DamageModifiersPtr = value.Ptr;
    }
    public QListPtr<StatusEffectAttributeModifier> KnockbackModifiers
    {
      get => new QListPtr<StatusEffectAttributeModifier>(KnockbackModifiersPtr);
      set => KnockbackModifiersPtr = value.Ptr;
    }
    public QListPtr<StatusEffectAttributeModifier> ScaleModifiers
    {
      get => new QListPtr<StatusEffectAttributeModifier>(ScaleModifiersPtr);
      set => ScaleModifiersPtr = value.Ptr;
    }
    /// <summary>
    /// Folds every field into the seed 1093, the lists by pointer rather than by content.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked { 
        var hash = 1093;
        hash = hash * 31 + DamageAttribute.GetHashCode();
        hash = hash * 31 + DamageModifiersPtr.GetHashCode();
        hash = hash * 31 + Entity.GetHashCode();
        hash = hash * 31 + KnockbackAttribute.GetHashCode();
        hash = hash * 31 + KnockbackModifiersPtr.GetHashCode();
        hash = hash * 31 + OriginalScale.GetHashCode();
        hash = hash * 31 + ScaleAttribute.GetHashCode();
        hash = hash * 31 + ScaleModifiersPtr.GetHashCode();
        return hash;
      }
    }
    /// <summary>
    /// Zeroes the three list pointers without freeing the lists.
    /// </summary>
    public unsafe void ClearPointers(Frame f, EntityRef entity)
    {
      DamageModifiersPtr = default;
      KnockbackModifiersPtr = default;
      ScaleModifiersPtr = default;
    }
    public static unsafe void OnRemoved(FrameBase frame, EntityRef entity, void* ptr) {
      var p = (StatusEffectsModifiers*)ptr;
      p->ClearPointers((Frame)frame, entity);
    }

    /// <summary>
    /// Records the owning entity first, then captures its current scale as the baseline.
    /// </summary>
    public unsafe void Init(Frame frame, EntityRef entity)
    {
      Entity = entity;
      
      if (EntityUtils.TryGetGameEntity(frame, entity, out GameEntity* gameEntity))
      {
        OriginalScale = gameEntity->Scale;
      }
    }
  }
}
