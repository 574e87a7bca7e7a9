/*
 * Component holding a list of character entities, the index of the current one, and a cooldown
 * that gates character swaps. TryFind goes from a character to its owning player entity and
 * fetches this component there. While swapping is disallowed, Update counts the cooldown down and
 * allows swapping again when it reaches zero.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Collections;
using Quantum.Inspector;
using static Quantum.FramePrinter;

namespace Quantum {
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct PartnersManager : Quantum.IComponent {
    [FieldOffset(8)]
    [PtrQList(typeof(EntityRef))]
    private Ptr CharacterEntitiesPtr;
    [FieldOffset(4)]
    public QBoolean CharacterSwapAllowed;
    [FieldOffset(16)]
    public FP CharacterSwapCooldown;
    [FieldOffset(0)]
    public Int32 CurrentCharacterIndex;
    public QListPtr<EntityRef> CharacterEntities { 
      get {
        return new QListPtr<EntityRef>(CharacterEntitiesPtr);
      }
      set {
        this.CharacterEntitiesPtr = value.Ptr;
      }
    }
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 881;
        hashCode = hashCode * 31 + CharacterEntitiesPtr.GetHashCode();
        hashCode = hashCode * 31 + CharacterSwapAllowed.GetHashCode();
        hashCode = hashCode * 31 + CharacterSwapCooldown.GetHashCode();
        hashCode = hashCode * 31 + CurrentCharacterIndex.GetHashCode();
        return hashCode;
      }
    }
    public void ClearPointers(Frame f, EntityRef entity) {
      CharacterEntitiesPtr = default;
    }
    public static void OnRemoved(FrameBase frame, EntityRef entity, void* ptr) {
      var component = (PartnersManager*) ptr;
      component->ClearPointers((Frame) frame, entity);
    }
    public static bool TryFind(Frame frame, EntityRef characterEntityRef, out PartnersManager* partnersManager, out EntityRef entityRef) {
      // The result of PlayerManager.TryFind is not checked; success depends only on whether
      // ownerEntityRef carries a PartnersManager.
      PlayerManager.TryFind(frame, characterEntityRef, out var _, out var ownerEntityRef);
      if (EntityUtils.TryGetPartnersManager(frame, ownerEntityRef, out var partnersManagerData)) {
        partnersManager = partnersManagerData;
        entityRef = ownerEntityRef;
        return true;
      } 
      partnersManager = null;
      entityRef = EntityRef.None;
      return false;
    }
    public void Update(Frame frame) {
      // The cooldown advances, by the step FrameCountUtils applies, only while swapping is
      // disallowed; on expiry it is clamped to 0 so it never stays negative.
      if (!CharacterSwapAllowed) {
        CharacterSwapCooldown = FrameCountUtils.UpdateFrameCountdown(frame, CharacterSwapCooldown);
        if (CharacterSwapCooldown <= 0) {
          CharacterSwapCooldown = 0;
          CharacterSwapAllowed = true;
        }
      }
    }
  }
}
