using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// <seealso cref="NavMeshAvoidanceAgent_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(NavMeshAvoidanceAgent_Prototype prototype) => VisitFallback(prototype);
  }

  /// <summary>
  /// Generated prototype for <see cref="Quantum.NavMeshAvoidanceAgent"/>. 
  /// This class is user extendable and it is never overridden by code-gen, see also <see cref="ComponentPrototype"/>
  /// </summary>
  [Serializable()]
  [Prototype(typeof(Quantum.NavMeshAvoidanceAgent))]
  public sealed unsafe partial class NavMeshAvoidanceAgent_Prototype : ComponentPrototype<Quantum.NavMeshAvoidanceAgent> {
    /// <summary>
    /// There are no fields to copy, so a default agent is added; true only if it was newly added.
    /// </summary>
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var addResult = f.Set(entity, default(NavMeshAvoidanceAgent));
      return addResult == SetResult.ComponentAdded;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
