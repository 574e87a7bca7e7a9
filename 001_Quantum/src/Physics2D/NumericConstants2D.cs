namespace Quantum.Physics2D {
  /// <summary>
  /// Imported by Tls.cs (using static); no 2D code reads a constant from it.
  /// </summary>
  internal static class NumericConstants2D {
  }
}
