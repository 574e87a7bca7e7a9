/*
 * Describes one hurt box by two joints with a point for each, a radius and a rectangle area. It
 * also holds cached local and global offsets and cached points for each end, plus IsIntangible and
 * IsInvincible flags.
 */
using Photon.Deterministic;

namespace Quantum {
  using System.Runtime.InteropServices;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Photon.Analyzer;
  using Quantum.Core;
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct HurtBox {
    [FieldOffset(32)]
    public FPVector2 CacheGlobalOffsetA;
    [FieldOffset(48)]
    public FPVector2 CacheGlobalOffsetB;
    [FieldOffset(128)]
    public FPVector3 CacheLocalOffsetA;
    [FieldOffset(152)]
    public FPVector3 CacheLocalOffsetB;
    [FieldOffset(64)]
    public FPVector2 CachePointA;
    [FieldOffset(80)]
    public FPVector2 CachePointB;
    [FieldOffset(0)]
    public int ID;
    [FieldOffset(12)]
    public QBoolean IsIntangible;
    [FieldOffset(16)]
    public QBoolean IsInvincible;
    [FieldOffset(4)]
    public int JointA;
    [FieldOffset(8)]
    public int JointB;
    [FieldOffset(96)]
    public FPVector2 PointA;
    [FieldOffset(112)]
    public FPVector2 PointB;
    [FieldOffset(24)]
    public FP Radius;
    [FieldOffset(176)]
    public SimpleAABB RectArea;

    /// <summary>
    /// Writes the struct's full byte image at once, so the field offsets define the serialized form
    /// and moving a field changes it.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      serializer.Stream.SerializeBuffer((byte*)ptr, sizeof(HurtBox));
    }
    /// <summary>
    /// Combines all fifteen fields in declaration order from seed 337, multiplying by 31 at each
    /// step.
    /// </summary>
    public override int GetHashCode() {
      var hash = 337;
      hash = hash * 31 + CacheGlobalOffsetA.GetHashCode();
      hash = hash * 31 + CacheGlobalOffsetB.GetHashCode();
      hash = hash * 31 + CacheLocalOffsetA.GetHashCode();
      hash = hash * 31 + CacheLocalOffsetB.GetHashCode();
      hash = hash * 31 + CachePointA.GetHashCode();
      hash = hash * 31 + CachePointB.GetHashCode();
      hash = hash * 31 + ID.GetHashCode();
      hash = hash * 31 + IsIntangible.GetHashCode();
      hash = hash * 31 + IsInvincible.GetHashCode();
      hash = hash * 31 + JointA.GetHashCode();
      hash = hash * 31 + JointB.GetHashCode();
      hash = hash * 31 + PointA.GetHashCode();
      hash = hash * 31 + PointB.GetHashCode();
      hash = hash * 31 + Radius.GetHashCode();
      hash = hash * 31 + RectArea.GetHashCode();
      return hash;
    }
  }
}
