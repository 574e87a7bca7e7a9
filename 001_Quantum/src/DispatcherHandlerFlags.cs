namespace Quantum {
  public static class DispatcherHandlerFlags {
    /// <summary>
    /// User-defined flags begin at bit 8, leaving the lower bits to the built-in options.
    /// </summary>
    public const int CustomFlagsShift = 8;

    /// <summary>
    /// Don't invoke handler in the current frame,  postpone to the next.
    /// </summary>
    public const uint DontInvokeIfAddedInAHandler = 1U << 1;

    /// <summary>
    /// No options.
    /// </summary>
    public const uint None = 0U;

    /// <summary>
    /// Remove after invoking once.
    /// </summary>
    public const uint Once = 1U;
  }
}
