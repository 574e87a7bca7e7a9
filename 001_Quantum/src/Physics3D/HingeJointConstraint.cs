using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Photon.Deterministic;

namespace Quantum.Physics3D
{
  /// <summary>
  /// Explicit byte offsets fix the layout so the struct can be overlaid in ConstraintData's shared
  /// region; each field's offset must stay past the end of the one before it.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  internal unsafe struct HingeJointConstraint {
    /// <summary>
    /// The shared joint data fills bytes 0 to 175; the hinge-specific fields start at 176.
    /// </summary>
    [FieldOffset( 0)] public JointConstraint JointConstraint;

    [FieldOffset(176)] public int               SolveMotor;
    [FieldOffset(180)] public int               SolveAngleLimits;
    [FieldOffset(184)] public FP                ActiveInertiaInv;
    [FieldOffset(192)] public FP                LowerAngVelBounds;
    [FieldOffset(200)] public FP                UpperAngVelBounds;
    [FieldOffset(208)] public FP                MaxMotorImpulse;
    [FieldOffset(216)] public FP                AccMotorImpulse;
    [FieldOffset(224)] public FPVector3         HingeAxisWorld;
    [FieldOffset(248)] public FPVector3         ConnectedAxisWorld;
    [FieldOffset(272)] public FPVector3         ConnectedOrthoCrossHinge1;
    [FieldOffset(296)] public FPVector3         ConnectedOrthoCrossHinge2;
    [FieldOffset(320)] public FPMatrix2x2       JacobianRotation;       // angular jacobian
    [FieldOffset(352)] public FPMatrix3x3       JacobianTranslation;    // linear jacobian

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void ComputeRotationJacobianInverse(ref FPMatrix2x2 jacobian, out FPMatrix2x2 result) {
      // A determinant with a raw value inside (-65, 65) is recomputed from the full raw products,
      // kept unshifted, so its low bits are not lost and its reciprocal does not overflow.
      FP det = jacobian.Determinant;
      int shift = 16;
      // fix overflow issues (small dets inverted give huge numbers)
      if (det.RawValue < 65 && det.RawValue > -65) {
        // not using Determinant as it would give lower precision here
        det = FP._1;
        det.RawValue = (jacobian.M00.RawValue * jacobian.M11.RawValue) - (jacobian.M10.RawValue * jacobian.M01.RawValue);
        // not using fp division here which has a 16.16 operand restriction
        shift = 0;
      }
      // A singular jacobian yields a zero inverse rather than dividing by zero, so this constraint
      // then applies no correction.
      if (det.RawValue == 0)
        result = FPMatrix2x2.Zero;
      else {
        // optimized algebraic computation of inverse
        det.RawValue = (FP._1.RawValue << FP.FRACTIONAL_BITS) / det.RawValue;
        // The inverse of [a b; c d] is [d -b; -c a] / det; the shift is 16 for a normal det and 0
        // for one rebuilt from raw products.
        result.M00.RawValue =  (jacobian.M11.RawValue * det.RawValue) >> shift;
        result.M01.RawValue = -((jacobian.M01.RawValue * det.RawValue) >> shift);
        result.M10.RawValue = -((jacobian.M10.RawValue * det.RawValue) >> shift);
        result.M11.RawValue =  (jacobian.M00.RawValue * det.RawValue) >> shift;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void ComputeTranslationJacobianInverse(ref FPMatrix3x3 jacobian, out FPMatrix3x3 result) {
      int shift = 16;
      // Cofactors of the first row, each product rescaled to fixed point before subtracting; they
      // are reused for the first column of the inverse.
      long _22_11 = (jacobian.M11.RawValue*jacobian.M22.RawValue >> FP.FRACTIONAL_BITS) - (jacobian.M12.RawValue*jacobian.M21.RawValue >> FP.FRACTIONAL_BITS);
      long _12_02 = (jacobian.M10.RawValue*jacobian.M22.RawValue >> FP.FRACTIONAL_BITS) - (jacobian.M12.RawValue*jacobian.M20.RawValue >> FP.FRACTIONAL_BITS);
      long _21_12 = (jacobian.M10.RawValue*jacobian.M21.RawValue >> FP.FRACTIONAL_BITS) - (jacobian.M11.RawValue*jacobian.M20.RawValue >> FP.FRACTIONAL_BITS);

      long a_v = jacobian.M00.RawValue*_22_11;
      long b_v = jacobian.M01.RawValue*_12_02;
      long c_v = jacobian.M02.RawValue*_21_12;

      // Cofactor expansion along row 0, with each term rescaled separately.
      long det = (a_v >> FP.FRACTIONAL_BITS) - (b_v >> FP.FRACTIONAL_BITS) + (c_v >> FP.FRACTIONAL_BITS);

      // A small determinant is replaced by the unshifted sum, with shift set to 0, to match the
      // precision handling in the 2x2 case.
      if (det < 65 && det > -65) { // if 64 is caused by small floating error, mul, otherwise use fp blind 0
        det = a_v - b_v + c_v;
        shift = 0;
      }

      if (det == 0)
        result = FPMatrix3x3.Zero;
      else {
        // Reciprocal of the determinant; every cofactor below is multiplied by it and shifted back
        // by the chosen amount.
        det = (FP._1.RawValue << FP.FRACTIONAL_BITS) / det;

        // Hey! Pay attention! Watch out! Beware! The lines below might cause some serious introspection and a trip to your favorite psychologist!
        // If you ever think about modifying the code ... DON'T. Just don't, it will cost you your mind, sanity, friends, wife, dog and cat ... just don't ...
        // Again: think about it, how many times, how many hours wasted? DON'T DO IT!

        result.M00.RawValue = (_22_11 * det) >> shift;
        // Each entry is a cofactor of the transposed matrix, so signs alternate by position and
        // the indices cross over.
        result.M10.RawValue = -((_12_02 * det) >> shift); // row 1  (remember code is row major, comments are column major)
        result.M20.RawValue = (_21_12 * det) >> shift;

        result.M01.RawValue = -((((jacobian.M01.RawValue*jacobian.M22.RawValue >> FP.FRACTIONAL_BITS)
                               - (jacobian.M02.RawValue*jacobian.M21.RawValue >> FP.FRACTIONAL_BITS)) * det) >> shift);
        result.M11.RawValue = (((jacobian.M00.RawValue*jacobian.M22.RawValue >> FP.FRACTIONAL_BITS)
                              - (jacobian.M02.RawValue*jacobian.M20.RawValue >> FP.FRACTIONAL_BITS)) * det) >> shift;
        result.M21.RawValue = -((((jacobian.M00.RawValue*jacobian.M21.RawValue >> FP.FRACTIONAL_BITS)
                               - (jacobian.M01.RawValue*jacobian.M20.RawValue >> FP.FRACTIONAL_BITS)) * det) >> shift);

        result.M02.RawValue = (((jacobian.M01.RawValue*jacobian.M12.RawValue >> FP.FRACTIONAL_BITS)
                              - (jacobian.M02.RawValue*jacobian.M11.RawValue >> FP.FRACTIONAL_BITS)) * det) >> shift;
        result.M12.RawValue = -((((jacobian.M00.RawValue*jacobian.M12.RawValue >> FP.FRACTIONAL_BITS)
                               - (jacobian.M02.RawValue*jacobian.M10.RawValue >> FP.FRACTIONAL_BITS)) * det) >> shift);
        result.M22.RawValue = (((jacobian.M00.RawValue*jacobian.M11.RawValue >> FP.FRACTIONAL_BITS)
                              - (jacobian.M01.RawValue*jacobian.M10.RawValue >> FP.FRACTIONAL_BITS)) * det) >> shift;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal FPVector3 GetOrthogonalAxisNormalized(FPVector3 v) {
      // Crossing with Up works unless v is parallel to Up, in which case the cross product is
      // zero.
      FPVector3 cross = FPVector3.Cross(v, FPVector3.Up);
      cross = FPVector3.Normalize(cross, out FP sqrMag);
      // A zero squared magnitude means v was parallel to Up, so Forward is used instead; v itself
      // must not be zero.
      if (sqrMag.RawValue != 0)
        return cross;
      else {
        cross = FPVector3.Cross(v, FPVector3.Forward).Normalized;
        Assert.Check(cross.SqrMagnitude.RawValue != 0);
        return cross;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal unsafe FP ComputeCurrentHingeRelAngle(HingeJoint3D* hingeJoint, FPQuaternion rotJoint, FPQuaternion rotConnectedAnchor) {
      // Rotation of the connected anchor relative to the joint, measured from the rest orientation
      // stored inverted in _relRotRefInv.
      FPQuaternion relRot = rotConnectedAnchor * rotJoint.Inverted * (FPQuaternion)hingeJoint->_relRotRefInv;
      FPVector3 axisPart = new FPVector3(relRot.X, relRot.Y, relRot.Z);
      FP axisPartMag = axisPart.Magnitude;
      FP relRotW = relRot.W;
      // 2 * atan2(|xyz|, w) gives the rotation angle; taking the sign of xyz along the hinge axis
      // makes the angle signed around HingeAxisWorld.
      FP currentAngle = 2 * FPMath.Atan2(axisPartMag, FPMath.Sign(FPVector3.Dot(axisPart, HingeAxisWorld)) * relRotW);
      if (currentAngle < -FP.Pi) // [-Pi, Pi] is the wanted output range
        return currentAngle + FP.PiTimes2;
      else if (currentAngle > FP.Pi)
        return currentAngle - FP.PiTimes2;
      return currentAngle;
    }
  }
}
