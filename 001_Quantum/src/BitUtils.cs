namespace Quantum {
  /// <summary>
  /// Bit helpers; the generated code imports it with <c>using static</c>.
  /// </summary>
  public static class BitUtils {
  }
}
