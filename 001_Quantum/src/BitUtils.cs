namespace Quantum {
  /// <summary>
  /// Bit helpers the generated code imports with <c>using static</c>; none of them is called yet.
  /// </summary>
  public static class BitUtils {
  }
}
