namespace Quantum.Physics2D {
  /// <summary>
  /// Raw 16.16 values shared by the 2D physics code.
  /// </summary>
  internal static class NumericConstants2D {
    public const long RAW_ONE  = 65536;
    public const long RAW_HALF = 32768;
    public const int  FP_SHIFT = 16;
  }
}
