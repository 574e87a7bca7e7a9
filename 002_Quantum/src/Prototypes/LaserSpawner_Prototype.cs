/*
 * Builds a LaserSpawner component from an authored count, speed and time ranges, a starting Timer
 * and two asset references. Materialize copies each value in a single pass; the AssetGuid fields
 * are copied as identifiers, without loading or checking the assets they point to.
 */
namespace Quantum.Prototypes {
  using System;
  using Quantum;
  using Photon.Deterministic;
  using Quantum.Inspector;
  using Quantum.Core;
  
  [Serializable()]
  [ComponentPrototype(typeof(Quantum.LaserSpawner))]
  public sealed unsafe class LaserSpawner_Prototype : ComponentPrototype<Quantum.LaserSpawner> {
    public Int32 Count;
    /// <summary>
    /// Min and max pairs are copied separately with no ordering check; the same holds for MinTime
    /// and MaxTime.
    /// </summary>
    public Photon.Deterministic.FP MinSpeed;
    public Photon.Deterministic.FP MaxSpeed;
    public Photon.Deterministic.FP Timer;
    public Photon.Deterministic.FP MinTime;
    public Photon.Deterministic.FP MaxTime;
    /// <summary>
    /// An AssetGuid, so only the identifier is copied into the component.
    /// </summary>
    public Quantum.AssetGuid LaserPrototype;
    public Quantum.AssetGuid LaserSurface;
    /// <summary>
    /// Starts from a default LaserSpawner, so any component field Materialize does not set keeps
    /// its default value; returns true only when Set reports ComponentAdded.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var result = new Quantum.LaserSpawner();
      Materialize((Frame)f, ref result, in context);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public override Boolean SetEntityRefs(FrameBase f, EntityRef entity, MapEntityLookup mapEntities) {
      var result = f.Get<Quantum.LaserSpawner>(entity);
      SetEntityRefs((Frame)f, ref result, mapEntities);
      return f.Set(entity, result) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref Quantum.LaserSpawner result, in PrototypeMaterializationContext context) {
      result.Count = Count;
      result.LaserPrototype = LaserPrototype;
      result.LaserSurface = LaserSurface;
      result.MaxSpeed = MaxSpeed;
      result.MaxTime = MaxTime;
      result.MinSpeed = MinSpeed;
      result.MinTime = MinTime;
      result.Timer = Timer;
    }
    public void SetEntityRefs(Frame frame, ref Quantum.LaserSpawner result, MapEntityLookup mapEntities) {
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
