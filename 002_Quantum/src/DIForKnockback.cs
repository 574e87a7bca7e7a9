/*
 * Fixed-point angle and maximum knockback for directional influence.
 */
using System;
using Photon.Deterministic;

namespace Quantum
{
  [Serializable]
  public struct DIForKnockback
  {
    public FP Angle;
    public FP MaxKnockback;
  }
}
