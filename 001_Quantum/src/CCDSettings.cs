using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Photon.Deterministic;

namespace Quantum
{
  /// <summary>
  /// Quantum continuous-collision detection (CCD) settings.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct CCDSettings
  {
		/// <summary>
		/// 40 bytes: four ints (including padding) take 16 bytes, then three 8-byte FP values
		/// follow.
		/// </summary>
		public const int SIZE = 40;

		[FieldOffset(0)]  private int _allowCCD;
		[FieldOffset(4)]  public int MaxTimeOfImpactIterations;
		[FieldOffset(8)]  public int MaxRootFindingIterations;
		/// <summary>
		/// Padding keeps the FP fields 8-byte aligned at offset 16.
		/// </summary>
		[FieldOffset(12)] private int _padding;
		[FieldOffset(16)] public FP CCDDistanceTolerance;
		[FieldOffset(24)] internal FP _linearVelocityThresholdSqr;
		[FieldOffset(32)] internal FP _angularVelocityThresholdSqr;

    /// <summary>
    /// Constructs a <see cref="CCDSettings"/> instance and copies values from <see cref="PhysicsCommon.Config"/>.
    /// </summary>
    public CCDSettings(PhysicsCommon.Config config)
    {
      // Stored as an int so the explicit layout has a fixed size. AllowCCD tests for exactly 1.
      _allowCCD = config.AllowCCD ? 1 : 0;
      MaxTimeOfImpactIterations  = config.MaxTimeOfImpactIterations;
      MaxRootFindingIterations   = config.MaxRootFindingIterations;
      CCDDistanceTolerance       = config.CCDDistanceTolerance;
      _padding  = 0;
			_linearVelocityThresholdSqr = default;
			_angularVelocityThresholdSqr = default;
      // The setters square the value, so the squared fields are zeroed first to satisfy definite
      // assignment.
      LinearVelocityThreshold    = config.CCDLinearVelocityThreshold;
      AngularVelocityThreshold   = config.CCDAngularVelocityThreshold;
    }

		/// <summary>
		/// Consider objects that have moved faster than the <see cref="LinearVelocityThreshold"/> and <see cref="AngularVelocityThreshold"/> for CCD.
		/// </summary>
		public bool AllowCCD {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _allowCCD == 1;
		}

    
		/// <summary>
		/// The linear velocity threshold for continuous collision detection.
		/// </summary>
		public FP LinearVelocityThreshold {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set {
				// Negative thresholds clamp to 0 before squaring, so the stored square is never
				// made from a negative input.
				_linearVelocityThresholdSqr.RawValue = Math.Max(0L, value.RawValue);
				// Fixed-point square: raw values are in 16.16 format, so the product is shifted
				// right 16. For example, 2.0 (raw 131072) becomes 4.0 (raw 262144). Large raw
				// values can overflow the long.
				_linearVelocityThresholdSqr.RawValue = _linearVelocityThresholdSqr.RawValue * _linearVelocityThresholdSqr.RawValue >> 16;
			}
		}

    /// <summary>
    /// The angular velocity threshold for continuous collision detection.
    /// </summary>
    public FP AngularVelocityThreshold {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => FPMath.Sqrt(_angularVelocityThresholdSqr);
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set {
        _angularVelocityThresholdSqr.RawValue = Math.Max(0L, value.RawValue);
        _angularVelocityThresholdSqr.RawValue = _angularVelocityThresholdSqr.RawValue * _angularVelocityThresholdSqr.RawValue >> 16;
      }
    }
  }
}
