/*
 * Creates a NavMeshAvoidanceObstacle from inspector values. AddToEntity starts from a default
 * component and lets Materialize copy the radius, active state and layer into it. It then sets the
 * component on the entity and returns true only when the result is ComponentAdded.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// <seealso cref="NavMeshAvoidanceObstacle_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(NavMeshAvoidanceObstacle_Prototype prototype) => VisitFallback(prototype);
  }

  /// <summary>
  /// Generated prototype for <see cref="Quantum.NavMeshAvoidanceObstacle"/>. 
  /// This class is user extendable and it is never overridden by code-gen, see also <see cref="ComponentPrototype"/>
  /// </summary>
  [Serializable()]
  [Prototype(typeof(Quantum.NavMeshAvoidanceObstacle))]
  public sealed unsafe partial class NavMeshAvoidanceObstacle_Prototype : ComponentPrototype<Quantum.NavMeshAvoidanceObstacle> {
    /// <summary>
    /// With these defaults, an obstacle added without edits is active with a radius of 0.25.
    /// </summary>
    public FP Radius = FP._0_25;
    public Boolean IsActive = true;
    [Layer()]
    public Byte AvoidanceLayer;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      NavMeshAvoidanceObstacle component = default;
      Materialize(f, ref component);
      var addResult = f.Set(entity, component);
      return addResult == SetResult.ComponentAdded;
    }
    /// <summary>
    /// Copies the three fields one to one; any other field of result keeps the value it had on
    /// entry.
    /// </summary>
    public void Materialize(FrameBase frame, ref NavMeshAvoidanceObstacle result) {
      result.Radius = Radius;
      result.IsActive = IsActive;
      result.AvoidanceLayer = AvoidanceLayer;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
