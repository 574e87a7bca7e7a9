namespace Quantum.Physics2D {
  /// <summary>
  /// Marks the per-kind joint constraint data a joint constraint solver works on.
  /// </summary>
  internal interface IJointConstraint {
  }
}
