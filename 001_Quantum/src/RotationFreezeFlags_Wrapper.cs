/*
 * Wraps a RotationFreezeFlags value in a serializable byte field for prototypes, with implicit
 * casts in both directions.
 */
namespace Quantum {
  using System;
  using Photon.Deterministic;
  using Quantum.Core;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Quantum.Physics3D;
  using Quantum.Prototypes;
  using Quantum.Task;
  using Quantum;
  
  [Serializable]
  [Prototype(typeof(RotationFreezeFlags))]
  public struct RotationFreezeFlags_Wrapper {
    public Byte Value;

    public static implicit operator RotationFreezeFlags(RotationFreezeFlags_Wrapper value) {
      return (RotationFreezeFlags)value.Value;
    }

    /// <summary>
    /// Casting to Byte keeps only the low eight bits of the flags value.
    /// </summary>
    public static implicit operator RotationFreezeFlags_Wrapper(RotationFreezeFlags value) {
      return new RotationFreezeFlags_Wrapper {Value = (Byte)value};
    }
  }
}
