namespace Quantum {
  /// <summary>
  /// Bit helpers the generated code imports with <c>using static</c>; none of them is called.
  /// </summary>
  public static class BitUtils {
  }
}
