/*
 * Editor-side form of the HitBox struct. Materialize copies its flags, joint and id numbers,
 * cached offsets, positions and radius, casts the type and priority prototypes to their runtime
 * enums, copies the attack data ids into a frame list and materializes the nested RectArea into
 * the result in place.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(HitBox))]
  [Serializable]
  public unsafe sealed class HitBox_Prototype : StructPrototype
{
    public QBoolean Active;
    public HitBoxType_Prototype HitBoxType;
    public HitBoxPriority_Prototype Priority;
    public Int32 ID;
    public Int32 JointID;
    public FPVector2 CachePoint;
    public FPVector3 CacheLocalOffset;
    public FPVector2 CacheGlobalOffset;
    public FP Radius;
    public FPVector2 CurrentPosition;
    public FPVector2 PreviousPosition;
    public QBoolean Interpolate;
    public SimpleAABB_Prototype RectArea;
    [Inspector.DynamicCollection]
    public Int32[] AttackDatas = new Int32[0];
    public void Materialize(Frame frame, ref HitBox result, in PrototypeMaterializationContext context) {
      result.Active = this.Active;
      // An empty AttackDatas array leaves the list default; otherwise each int is copied directly
      // into a newly allocated frame list, keeping array order.
      if ((AttackDatas.Length == 0)) {
        result.AttackDatas = default;
      } else {
        var list = frame.AllocateList<Int32>(result.AttackDatas, AttackDatas.Length);
        for (int i = 0; i < AttackDatas.Length; i++) {
          Int32 item = AttackDatas[i];
          list.Add(item);
        }
        result.AttackDatas = list;
      }
      result.CacheGlobalOffset = this.CacheGlobalOffset;
      result.CacheLocalOffset = this.CacheLocalOffset;
      result.CachePoint = this.CachePoint;
      result.CurrentPosition = this.CurrentPosition;
      result.HitBoxType = (HitBoxType)this.HitBoxType;
      result.ID = this.ID;
      result.Interpolate = this.Interpolate;
      result.JointID = this.JointID;
      result.PreviousPosition = this.PreviousPosition;
      result.Priority = (HitBoxPriority)this.Priority;
      result.Radius = this.Radius;
      // RectArea is used without a null check, so the prototype must have it set; it writes
      // straight into result.RectArea through the ref.
      RectArea.Materialize(frame, ref result.RectArea, in context);
    }
  }
}
#pragma warning restore 1591
