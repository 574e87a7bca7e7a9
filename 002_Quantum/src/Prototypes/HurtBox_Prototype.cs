/*
 * Materializes the HurtBox struct from editor data: the two joint ids, id, cached points and
 * offsets, segment end points, radius and the intangible and invincible flags are copied
 * unchanged, and the nested RectArea prototype fills result.RectArea in place.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(HurtBox))]
  [Serializable]
  public unsafe sealed class HurtBox_Prototype : StructPrototype
{
    public Int32 JointA;
    public Int32 JointB;
    public Int32 ID;
    public FPVector2 CachePointA;
    public FPVector2 CachePointB;
    public FP Radius;
    public FPVector3 CacheLocalOffsetA;
    public FPVector2 CacheGlobalOffsetA;
    public FPVector3 CacheLocalOffsetB;
    public FPVector2 CacheGlobalOffsetB;
    public FPVector2 PointA;
    public FPVector2 PointB;
    public SimpleAABB_Prototype RectArea;
    public QBoolean IsIntangible;
    public QBoolean IsInvincible;
    public void Materialize(Frame frame, ref HurtBox result, in PrototypeMaterializationContext context) {
      result.CacheGlobalOffsetA = this.CacheGlobalOffsetA;
      result.CacheGlobalOffsetB = this.CacheGlobalOffsetB;
      result.CacheLocalOffsetA = this.CacheLocalOffsetA;
      result.CacheLocalOffsetB = this.CacheLocalOffsetB;
      result.CachePointA = this.CachePointA;
      result.CachePointB = this.CachePointB;
      result.ID = this.ID;
      result.IsIntangible = this.IsIntangible;
      result.IsInvincible = this.IsInvincible;
      result.JointA = this.JointA;
      result.JointB = this.JointB;
      result.PointA = this.PointA;
      result.PointB = this.PointB;
      result.Radius = this.Radius;
      // RectArea is the only field needing its own Materialize call, and no null check guards it,
      // so the prototype must have it set.
      RectArea.Materialize(frame, ref result.RectArea, in context);
    }
  }
}
#pragma warning restore 1591
