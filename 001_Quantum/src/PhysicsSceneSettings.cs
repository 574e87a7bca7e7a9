using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;

namespace Quantum {
  /// <summary>
  /// Struct that holds some simulation parameter for a physics scene.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct PhysicsSceneSettings {
    /// <summary>
    /// Size in bytes. The explicit offsets below must match it, and they end with the CCD settings
    /// at 256.
    /// </summary>
    public const int SIZE = 296;

    [FieldOffset(0)] internal PhysicsSceneSettingsFlags _flags;
    [FieldOffset(1)] public PhysicsCommon.ConstraintsSolverType SolverType;
    /// <summary>
    /// Pads so SolverIterations starts on a 2-byte boundary.
    /// </summary>
    [FieldOffset(2)] short _padding;
    [FieldOffset(4)] public UInt16 SolverIterations;
    [FieldOffset(6)] public UInt16 PositionSolverIterations;

    const int LAYER_START = 8;
    public const int LAYER_COUNT = 32;
    /// <summary>
    /// A fixed array of layer masks that determines the collision pairs matrix.<br/>
    /// 1 - Enabled<br/>
    /// 0 - Disabled
    /// </summary>
    [FieldOffset(LAYER_START)] public fixed int Layers[LAYER_COUNT];

    /// <summary>
    /// 8 + 4 * 32 = 136, the first offset after the layer masks. The following hardcoded offsets
    /// start at 144.
    /// </summary>
    const int FIRST_FP = LAYER_START + sizeof(int) * LAYER_COUNT;
    /// <summary>
    /// Allow penetration allowance.
    /// Define a small value to allow a negligible amount of penetration between colliders.
    /// </summary>
    [FieldOffset(FIRST_FP)] public FP          PenetrationAllowance;

    /// <summary>
    /// Percentage of penetration corrections.
    /// Define how "slow" the solver solves the penetration of shapes.
    /// A lower value will result in a slow solve, "pulling" the objects over time.
    /// Defining a too high value can cause bad penetration solves and performance issue.
    /// </summary>
    [FieldOffset(144)] public FP          PenetrationCorrection;

    /// <summary>
    /// Define the minimal velocity that an object must move to be integrated (added)using its velocity.
    /// </summary>
    [FieldOffset(152)] public FP          MinLinearIntegration;

    /// <summary>
    /// Define the minimal angular velocity necessary to integrate this object using its velocity.
    /// </summary>
    [FieldOffset(160)] public FP          MinAngularIntegration;

    /// <summary>
    /// Define the amount of time (in seconds) that an object must rest before being put to sleep.
    /// </summary>
    [FieldOffset(168)] public FP          SleepTimeSec;

    /// <summary>
    /// Define the minimal linear movement to be able to consider this object as active.
    /// </summary>
    [FieldOffset(176)] public FP          LinearSleepTolerance;

    /// <summary>
    /// Define the minimal angular movement to be able to consider this object as active. Value calculated in radians.
    /// </summary>
    [FieldOffset(184)] public FP          AngularSleepToleranceInRad;

    /// <summary>
    /// Override default gravity <see cref="Photon.Deterministic.FPVector3.Down"/>.
    /// </summary>
    [FieldOffset(192)] public FPVector3   Gravity;

    /// <summary>
    /// Define a vertical napkin where physics objects will be baked on.<br/>
    /// Collider shapes can only contain 2 dimension values (e.g. x/z or x/y).
    /// </summary>
    [FieldOffset(216)] public Transform2DVertical DefaultVerticalTransform;

    /// <summary>
    /// Internal settings for Gilbert–Johnson–Keerthi algorithm.
    /// </summary>
    [FieldOffset(232)] public GJKSettings GJKSettings;

    /// <summary>
    /// Internal settings for Continuous Collision Detection against scene bodies.
    /// </summary>
    [FieldOffset(256)] public CCDSettings CCDSettings;

    public bool AllowSleeping {
      get => (_flags & PhysicsSceneSettingsFlags.AllowSleeping) == PhysicsSceneSettingsFlags.AllowSleeping;
      set {
        if (value) {
          _flags |= PhysicsSceneSettingsFlags.AllowSleeping;
        } else {
          // byte.MaxValue XOR the flag clears only that bit and keeps the others.
          _flags &= unchecked((PhysicsSceneSettingsFlags)byte.MaxValue ^ PhysicsSceneSettingsFlags.AllowSleeping);
        }
      }
    }

    /// <summary>
    /// This property has a setter only, so the flag cannot be read back through it.
    /// </summary>
    public bool UseVerticalTransform {
      set {
        if (value) {
          _flags |= PhysicsSceneSettingsFlags.UseVerticalTransform;
        } else {
          _flags &= unchecked((PhysicsSceneSettingsFlags)byte.MaxValue ^ PhysicsSceneSettingsFlags.UseVerticalTransform);
        }
      }
    }

    public bool UseAngularVelocity {
      set {
        if (value) {
          _flags |= PhysicsSceneSettingsFlags.UseAngularVelocity;
        } else {
          _flags &= unchecked((PhysicsSceneSettingsFlags)byte.MaxValue ^ PhysicsSceneSettingsFlags.UseAngularVelocity);
        }
      }
    }

    /// <summary>
    /// Enables or disables joints inside physics engine.
    /// </summary>
    public bool UseJoints {
      get => (_flags & PhysicsSceneSettingsFlags.UseJoints) == PhysicsSceneSettingsFlags.UseJoints;
      set {
        if (value) {
          _flags |= PhysicsSceneSettingsFlags.UseJoints;
        } else {
          _flags &= unchecked((PhysicsSceneSettingsFlags)byte.MaxValue ^ PhysicsSceneSettingsFlags.UseJoints);
        }
      }
    }

    /// <summary>
    /// Each flag is a single bit in the byte at offset 0, so at most 8 flags fit.
    /// </summary>
    [Flags]
    internal enum PhysicsSceneSettingsFlags : byte {
      AllowSleeping = (1 << 0),
      UseVerticalTransform = (1 << 1),
      UseAngularVelocity = (1 << 2),
      UseJoints = (1 << 3)
    }
  }
}
