namespace Quantum {
  /// <summary>
  /// Empty class that the generated code imports with <c>using static</c>.
  /// </summary>
  public static class BitUtils {
  }
}
