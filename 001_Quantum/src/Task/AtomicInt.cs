namespace Quantum.Task {
  using System.Threading;

  /// <summary>
  /// A 32-bit integer changed only through interlocked operations, safe to share between task
  /// threads. It lives in unmanaged memory too, so it holds nothing but the value.
  /// </summary>
  public struct AtomicInt {
    int _value;

    public int Value => Volatile.Read(ref _value);

    /// <summary>
    /// Sets the value and returns the previous one.
    /// </summary>
    public int Exchange(int value) {
      return Interlocked.Exchange(ref _value, value);
    }

    /// <summary>
    /// Sets the value only when it equals comparand, and returns the value found.
    /// </summary>
    public int CompareExchange(int value, int comparand) {
      return Interlocked.CompareExchange(ref _value, value, comparand);
    }

    /// <summary>
    /// Increments and returns the new value.
    /// </summary>
    public int IncrementPre() {
      return Interlocked.Increment(ref _value);
    }

    /// <summary>
    /// Increments and returns the value from before the increment.
    /// </summary>
    public int IncrementPost() {
      return Interlocked.Increment(ref _value) - 1;
    }
  }
}
