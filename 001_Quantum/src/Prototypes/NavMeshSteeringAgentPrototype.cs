/*
 * Creates a NavMeshSteeringAgent from a default component, copying MaxSpeed and Acceleration only
 * when their override flags are set. The result is stored on the entity, and true is returned only
 * when it was newly added.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// <seealso cref="NavMeshSteeringAgent_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(NavMeshSteeringAgent_Prototype prototype) => VisitFallback(prototype);
  }

  /// <summary>
  /// Generated prototype for <see cref="Quantum.NavMeshSteeringAgent"/>. 
  /// This class is user extendable and it is never overridden by code-gen, see also <see cref="ComponentPrototype"/>
  /// </summary>
  [Serializable()]
  [Prototype(typeof(Quantum.NavMeshSteeringAgent))]
  public sealed unsafe partial class NavMeshSteeringAgent_Prototype : ComponentPrototype<Quantum.NavMeshSteeringAgent> {
    public Boolean OverrideMaxSpeed;
    public Boolean OverrideAcceleration;
    public FP MaxSpeed;
    public FP Acceleration;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      NavMeshSteeringAgent component = default;
      PostMaterialize(f, ref component);
      var addResult = f.Set(entity, component);
      return addResult == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Each value is copied only when its own flag is on; otherwise the field keeps the zero of the
    /// default struct. Example: OverrideMaxSpeed false with MaxSpeed 5 leaves result.MaxSpeed at
    /// zero.
    /// </summary>
    private void PostMaterialize(FrameBase frame, ref NavMeshSteeringAgent result) {
      if (OverrideMaxSpeed) {
        result.MaxSpeed = MaxSpeed;
      }
      if (OverrideAcceleration) {
        result.Acceleration = Acceleration;
      }
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
