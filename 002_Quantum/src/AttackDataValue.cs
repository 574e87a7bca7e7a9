/*
 * Applies one configured operation to a value: Set replaces it, Multiply scales it, and any other
 * operation yields zero.
 */
namespace Quantum {
  using System;
  using Photon.Deterministic;

  [Serializable]
  public partial struct AttackDataValue {
    public AttackDataOperation Operation;
    public FP Value;

    public FP Combine(FP originalValue) => Operation switch {
      AttackDataOperation.Set => Value,
      AttackDataOperation.Multiply => originalValue * Value,
      _ => FP._0
    };
  }
}
