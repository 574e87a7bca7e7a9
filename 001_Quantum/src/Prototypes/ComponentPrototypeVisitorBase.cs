using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// Base visitor for component prototypes; unhandled prototypes end up in <see cref="VisitFallback"/>.
  /// </summary>
  public abstract unsafe partial class ComponentPrototypeVisitorBase {
    /// <summary>
    /// Any prototype whose visitor does not override its Visit overload lands here and throws, so a
    /// visitor must handle every prototype it can be dispatched.
    /// </summary>
    protected virtual void VisitFallback(ComponentPrototype prototype) {
      throw new NotImplementedException($"{prototype}");
    }
  }
}
