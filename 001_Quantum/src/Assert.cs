/*
 * Assertion helpers that report failure by throwing AssertException; every overload ends in
 * Fail(String), so any failed check surfaces as that one exception type with a message.
 */
namespace Quantum {
  using System;
  using System.Diagnostics;

  /// <summary>
  /// Thrown when an assertion fails.
  /// </summary>
  public class AssertException : Exception {
    public AssertException(String message) : base(message) {
    }
  }

  /// <summary>
  /// Check is compiled into DEBUG builds only; Always and Fail run in every build.
  /// </summary>
  public static class Assert {
    /// <summary>
    /// Being Conditional, calls to Check are removed from non-DEBUG builds together with their
    /// argument expressions, so those arguments are not evaluated there.
    /// </summary>
    [Conditional("DEBUG")]
    public static void Check(Boolean condition) {
      if (!condition) {
        Fail("Assertion failed");
      }
    }

    [Conditional("DEBUG")]
    public static void Check(Boolean condition, String message) {
      if (!condition) {
        Fail(message);
      }
    }

    /// <summary>
    /// The message goes through Format, which skips String.Format when no args are given, so braces
    /// in a bare message stay as written.
    /// </summary>
    [Conditional("DEBUG")]
    public static void Check(Boolean condition, String format, params Object[] args) {
      if (!condition) {
        Fail(Format(format, args));
      }
    }

    /// <summary>
    /// Arguments are joined with commas, e.g. Check(false, 3, 4) fails with "Assertion failed: 3,
    /// 4".
    /// </summary>
    [Conditional("DEBUG")]
    public static void Check(Boolean condition, params Object[] args) {
      if (!condition) {
        Fail("Assertion failed: " + String.Join(", ", args));
      }
    }

    public static void Always(Boolean condition) {
      if (!condition) {
        Fail("Assertion failed");
      }
    }

    public static void Always(Boolean condition, String message) {
      if (!condition) {
        Fail(message);
      }
    }

    public static void Always(Boolean condition, params Object[] args) {
      if (!condition) {
        Fail("Assertion failed: " + String.Join(", ", args));
      }
    }

    public static void Fail() {
      Fail("Assertion failed");
    }

    public static void Fail(String message) {
      throw new AssertException(message);
    }

    static String Format(String format, Object[] args) {
      return args == null || args.Length == 0 ? format : String.Format(format, args);
    }
  }
}
