using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Photon.Deterministic;

namespace Quantum
{
  /// <summary>
  /// Quantum GJK (Gilbert-Johnson-Keerthi) settings.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct GJKSettings
  {
    /// <summary>
    /// 24 bytes: two shorts, one int, and two 8-byte FP values.
    /// </summary>
    public const int SIZE = 24;

    [FieldOffset(0)]  internal short _simplexMinBitShift;
    [FieldOffset(2)]  internal short _simplexMaxBitShift;
    [FieldOffset(4)]  private int _shapeCastMaxIterations;

    [FieldOffset(8)]  internal FP _shapeCastHardTolerance;
    [FieldOffset(16)]  internal FP _shapeCastSoftTolerance;

    /// <summary>
    /// Constructs a <see cref="GJKSettings"/> instance and copies values from <see cref="PhysicsCommon.Config"/>.
    /// </summary>
    public GJKSettings(PhysicsCommon.Config config)
    {
      // Every field is zeroed before the setters run, because the setters read other fields, such
      // as the min shift and the hard tolerance.
      _shapeCastMaxIterations = 0;
      _shapeCastHardTolerance = default;
      _shapeCastSoftTolerance = default;
      _simplexMinBitShift = 0;
      _simplexMaxBitShift = 0;
      // Order matters. The hard tolerance must be set before the soft one, and the min shift
      // before the max, because each later setter clamps against the earlier value.
      ShapeCastMaxIterations = config.ShapeCastMaxIterations;
      ShapeCastHardTolerance = config.ShapeCastHardTolerance;
      ShapeCastSoftTolerance = config.ShapeCastSoftTolerance;
      SimplexMinBitShift = config.SimplexMinBitShift;
      SimplexMaxBitShift = config.SimplexMaxBitShift;
    }

    /// <summary>
    /// The number of consecutive margin size increases needed to consider two shapes intersecting in the GJK algorithm.<br/>
    /// Example: A value of 2 means that two colliders are intersecting, when the sum of their margins is doubled twice consecutively.<br/>
    /// Lowering this number will lead to an earlier prediction of two colliders intersecting. The contact tolerance will be smaller.<br/>
    /// Raising this number will increase the accuracy of the collision detection and make it "more real". The contact tolerance will be bigger.<br/>
    /// Calculation: SumOfShapeMargins * MinBitShift
    /// </summary>
    public int SimplexMinBitShift {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => _simplexMinBitShift = (short)Math.Max(value, 0);
    }

    /// <summary>
    /// The number of consecutive margin size increases in the GJK algorithm needed to force immediate contact generation.<br/>
    /// Example: A value of 2 means that two colliders will be in contact, when their margin is doubled twice consecutively.<br/>
    /// A lower bit shift is more accurate but increased the chance for flickering continuous collisions.<br/>
    /// Increasing this value increases stability and is for example used for capsules in continuous collision detection.
    /// </summary>
    public int SimplexMaxBitShift {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => _simplexMaxBitShift = Math.Max((short)value, _simplexMinBitShift);
    }

    /// <summary>
    /// Maximum iterations of the shape cast iterative algorithm.<br/>
    /// Minimum of 4.
    /// </summary>
    public int ShapeCastMaxIterations {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _shapeCastMaxIterations;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => _shapeCastMaxIterations = Math.Max(4, value);
    }

    /// <summary>
    /// A tolerance value to terminate shape cast calculation based on the difference of the current iteration and previous one.
    /// </summary>
    public FP ShapeCastHardTolerance {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => _shapeCastHardTolerance.RawValue = Math.Max(6L, value.RawValue);
    }

    /// <summary>
    /// The shape cast calculation is continued, if the distance of an contact result is below the soft tolerance.<br/>
    /// The calculation is continued until no contacts were found or a contact with a distance greater than or equal to the soft tolerance has been found.<br/>
    /// This algorithmic stabilization technique helps resolving 'getting stuck' issues in discrete collision detection.
    /// </summary>
    public FP ShapeCastSoftTolerance {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => _shapeCastSoftTolerance.RawValue = Math.Max(_shapeCastHardTolerance.RawValue, value.RawValue);
    }
  }
}
