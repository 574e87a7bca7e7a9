namespace Quantum.Collections {
  /// <summary>
  /// Collection helpers; the generated code imports it with <c>using static</c>.
  /// </summary>
  public static class QuantumCollectionUtils {
  }
}
