/*
 * Defines serializable entity variables nested five levels deep, in which each level holds an
 * array of the next level's type. Each level returns its first three entries as inputs A, B and C,
 * or null when the array is too short. The last level always returns null, which ends the nesting.
 * The file also declares empty attributes, a cache struct for state logic, a state change event
 * and a damage-over-time status effect.
 */
using Photon.Deterministic;
using System;

namespace Quantum {
  [Serializable]
  public unsafe class EntityVariable : EntityVariableBase {
    /// <summary>
    /// The array starts empty, so the getters return null instead of throwing.
    /// </summary>
    public SubEntityVariable1[] Inputs = new SubEntityVariable1[0];

    public override EntityVariableBase GetInputA() {
      // Entries past index 2 are never returned by any getter.
      if (Inputs.Length < 1) {
        return null;
      }

      return Inputs[0];
    }
    public override EntityVariableBase GetInputB() {
      if (Inputs.Length < 2) {
        return null;
      }

      return Inputs[1];
    }
    public override EntityVariableBase GetInputC() {
      if (Inputs.Length < 3) {
        return null;
      }

      return Inputs[2];
    }
  }
  [Serializable]
  public unsafe class SubEntityVariable1 : EntityVariableBase {
    public SubEntityVariable2[] Inputs = new SubEntityVariable2[0];

    public override EntityVariableBase GetInputA() {
      if (Inputs.Length < 1) {
        return null;
      }

      return Inputs[0];
    }
    public override EntityVariableBase GetInputB() {
      if (Inputs.Length < 2) {
        return null;
      }

      return Inputs[1];
    }
    public override EntityVariableBase GetInputC() {
      if (Inputs.Length < 3) {
        return null;
      }

      return Inputs[2];
    }
  }
  [Serializable]
  public unsafe class SubEntityVariable2 : EntityVariableBase {
    public SubEntityVariable3[] Inputs = new SubEntityVariable3[0];

    public override EntityVariableBase GetInputA() {
      if (Inputs.Length < 1) {
        return null;
      }

      return Inputs[0];
    }
    public override EntityVariableBase GetInputB() {
      if (Inputs.Length < 2) {
        return null;
      }

      return Inputs[1];
    }
    public override EntityVariableBase GetInputC() {
      if (Inputs.Length < 3) {
        return null;
      }

      return Inputs[2];
    }
  }
  [Serializable]
  public unsafe class SubEntityVariable3 : EntityVariableBase {
    public SubEntityVariable4[] Inputs = new SubEntityVariable4[0];

    public override EntityVariableBase GetInputA() {
      if (Inputs.Length < 1) {
        return null;
      }

      return Inputs[0];
    }
    public override EntityVariableBase GetInputB() {
      if (Inputs.Length < 2) {
        return null;
      }

      return Inputs[1];
    }
    public override EntityVariableBase GetInputC() {
      if (Inputs.Length < 3) {
        return null;
      }

      return Inputs[2];
    }
  }
  [Serializable]
  public unsafe class SubEntityVariable4 : EntityVariableBase {
    public override EntityVariableBase GetInputA() {
      return null;
    }

    public override EntityVariableBase GetInputB() {
      return null;
    }

    public override EntityVariableBase GetInputC() {
      return null;
    }
  }
  public class VariableTarget : System.Attribute {
  }
  public class DisplayTwoInputs : System.Attribute {
  }
  public class DisplayThreeInputs : System.Attribute {
  }
  public class EnableReadOnly : System.Attribute {
  }
  public class DrawWithLabel : System.Attribute {
  }
  [Serializable]
  public unsafe struct StateLogicChacheData {
    public AssetRefStateBehaviour[] DefaultBehaviours;
    public StateGroup[] StateInheritedGroups;

    /// <summary>
    /// Default gives empty arrays instead of null ones.
    /// </summary>
    public static StateLogicChacheData Default() {
      return new StateLogicChacheData() {
        DefaultBehaviours = new AssetRefStateBehaviour[0],
        StateInheritedGroups = new StateGroup[0],
      };
    }
  }
  [Serializable]
  public unsafe struct ChangeStateEvent {
    public HashString StateName;
    public Int32 TransitionFrames;

    public ChangeStateEvent(HashString stateName, Int32 transitionFrames) {
      StateName = stateName;
      TransitionFrames = transitionFrames;
    }
  }
  [Serializable]
  public unsafe class StatusEffectDamageOverTime : StatusEffectBase {
    public FP Damage;
    public FP FrameFrecuency;

    /// <summary>
    /// The countdown is stored on this effect object and resets to zero after each tick of damage.
    /// </summary>
    protected FP FrameCountToNextDamage = FP._0;

    protected override void OnApply(Frame frame, EntityRef targetEntity) {

    }

    protected override void OnRemove(Frame frame, EntityRef targetEntity) {

    }

    public override void OnUpdate(Frame frame, EntityRef targetEntity) {
      // The counter advances every update; once it reaches FrameFrecuency, damage is applied and
      // the counter resets, even when the target has no combat component. The knockout result is
      // discarded.
      FrameCountToNextDamage = FrameCountUtils.UpdateFrameCounter(frame, FrameCountToNextDamage);

      if (FrameCountUtils.IsFrameCounterComplete(FrameCountToNextDamage, FrameFrecuency)) {
        if (EntityUtils.TryGetCombat(frame, targetEntity, out var targetCombat)) {
          targetCombat->ApplyDamage(frame, Damage, out bool knockout);
        }

        FrameCountToNextDamage = FP._0;
      }
    }
  }
}
