namespace Quantum {
  using System;

  /// <summary>
  /// Simulation log. Info goes to standard output; warnings, errors and exceptions go to standard
  /// error.
  /// </summary>
  public static class Log {
    public static void Info(String format, params Object[] args) {
      Console.Out.WriteLine(Format(format, args));
    }

    public static void Warn(String format, params Object[] args) {
      Console.Error.WriteLine("WARN: " + Format(format, args));
    }

    public static void Error(String format, params Object[] args) {
      Console.Error.WriteLine("ERROR: " + Format(format, args));
    }

    public static void Exception(Exception exception) {
      Console.Error.WriteLine("EXCEPTION: " + exception);
    }

    static String Format(String format, Object[] args) {
      return args == null || args.Length == 0 ? format : String.Format(format, args);
    }
  }
}
