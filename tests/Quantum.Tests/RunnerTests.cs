using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Quantum.Tests {
  /// <summary>
  /// Runs the runner's Main in-process, from the repository root, and returns what it printed; runs
  /// are serialized since they share the console.
  /// </summary>
  public static class RunnerTests {
    static readonly Object Gate = new Object();

    /// <summary>
    /// The folder of Quantum.sln, above the test binaries.
    /// </summary>
    public static String RepositoryRoot() {
      var dir = AppContext.BaseDirectory;
      while (!File.Exists(Path.Combine(dir, "Quantum.sln"))) {
        dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar)) ?? throw new DirectoryNotFoundException("Quantum.sln");
      }
      return dir;
    }

    public static String Run(params String[] args) {
      var dir  = RepositoryRoot();
      var main = Assembly.Load("Quantum.Runner").GetType("Quantum.Runner.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
      lock (Gate) {
        // Tests outside this gate may write to the console at the same time, so the writer is synchronized
        // and read under its lock.
        var output = new StringWriter();
        var synchronizedOutput = TextWriter.Synchronized(output);
        var (stdout, stderr, cwd) = (Console.Out, Console.Error, Directory.GetCurrentDirectory());
        try {
          Console.SetOut(synchronizedOutput);
          Console.SetError(synchronizedOutput);
          Directory.SetCurrentDirectory(dir);
          var status = (Int32)main.Invoke(null, new Object[] { args });
          lock (synchronizedOutput) {
            return output + "exit " + status + Environment.NewLine;
          }
        } finally {
          Console.SetOut(stdout);
          Console.SetError(stderr);
          Directory.SetCurrentDirectory(cwd);
        }
      }
    }

    /// <summary>
    /// The one line the runner printed for <paramref name="who"/> (player 0's character by default) at the given tick.
    /// </summary>
    public static String Line(String output, Int32 tick, String who = "[Player: 0]") {
      return output.Split('\n').Single(l => l.StartsWith($"t={tick} {who}"));
    }
  }
}
