/*
 * Adds the PhysicsJoints3D_Prototype visit hook, which falls back to VisitFallback unless a
 * subclass overrides it.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;

namespace Quantum.Prototypes {
  /// <summary>
  /// <seealso cref="PhysicsJoints3D_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(PhysicsJoints3D_Prototype prototype) => VisitFallback(prototype);
  }
}
