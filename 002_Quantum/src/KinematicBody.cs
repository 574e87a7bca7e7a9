/*
 * Component with an active flag and a 2D fixed-point velocity. An enum-keyed get/set pair lets
 * other code read or write either value as a single FP number.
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
  public unsafe struct KinematicBody : Quantum.IComponent {
    [FieldOffset(0)]
    public QBoolean Active;
    [FieldOffset(8)]
    public FPVector2 Velocity;
    public override Int32 GetHashCode() {
      unchecked { 
        var hashCode = 821;
        hashCode = hashCode * 31 + Active.GetHashCode();
        hashCode = hashCode * 31 + Velocity.GetHashCode();
        return hashCode;
      }
    }
    /// <summary>
    /// Active reads as 1 or 0, and any variable without a case reads as 0.
    /// </summary>
    public FP GetValue(KinematicBodyVariable variable) {
      return variable switch {
        KinematicBodyVariable.Active => Active ? FP._1 : FP._0,
        KinematicBodyVariable.VelocityX => Velocity.X,
        KinematicBodyVariable.VelocityY => Velocity.Y,
        _ => 0,
      };
    }
    /// <summary>
    /// Active is converted from the number with FPUtility.ToBoolean; the velocity components are
    /// written in place, and unknown variables are ignored.
    /// </summary>
    public void SetValue(KinematicBodyVariable variable, FP value) {
      switch (variable) {
      case KinematicBodyVariable.Active:
        Active = FPUtility.ToBoolean(value);
        break;
      case KinematicBodyVariable.VelocityX:
        Velocity.X = value;
        break;
      case KinematicBodyVariable.VelocityY:
        Velocity.Y = value;
        break;
      }
    }
  }
}
