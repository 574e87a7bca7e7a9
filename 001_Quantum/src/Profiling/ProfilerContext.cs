/*
 * Owns every Profiler created for task threads and keeps up to 32 of them addressable by thread
 * index. It builds reports that bundle each profiler's samples with the Stopwatch frequency and
 * the number of simulations begun. Creation, reset and reporting all take one shared lock.
 */
namespace Quantum.Profiling {
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Threading;

  public class ProfilerContext {
    readonly object _lock;
    readonly Profiler[] _taskThreadProfilers;
    readonly List<Profiler> _allProfilers = new List<Profiler>();
    readonly List<double> _frameTimes = new List<double>();

    int _simulationCounter;
    long _frequency;

    public ProfilerContext() {
      _lock = new object();
      _frequency          = Stopwatch.Frequency;
      // Task thread indexes must be below 32.
      _taskThreadProfilers = new Profiler[32];
    }

    internal Profiler CreateProfilerForTaskThread(int taskThreadIndex, string name) {
      lock (_lock) {
        // Each call adds a new profiler to the reported list and replaces whatever sat at this
        // index. CreateProfiler takes the same lock again, which C# locks allow on the owning
        // thread.
        _taskThreadProfilers[taskThreadIndex] = CreateProfiler(name);
        return _taskThreadProfilers[taskThreadIndex];
      }
    }

    /// <summary>
    /// Should be invoked each time a Quantum Simulation begins. 
    /// </summary>
    public void SimulationBegin() {
      // Atomic, so it can be counted from any thread; the current value becomes the report's
      // SimulationId.
      Interlocked.Increment(ref _simulationCounter);
    }

    /// <summary>
    /// Should be invoked each time profiling should be reset.
    /// </summary>
    public void Reset() {
      lock (_lock) {
        _frequency = Stopwatch.Frequency;

        for (int i = 0; i < _allProfilers.Count; i++) {
          _allProfilers[i].Reset();
        }
      }
    }

    public ProfilerContextData CreateReport(int frame, bool isVerified) {
      lock (_lock) {
        var report = new ProfilerContextData() {
          Frame        = frame,
          Frequency    = _frequency,
          Profilers    = ArrayUtils.Map(_allProfilers, x => x.Report()),
          IsVerified   = isVerified,
          SimulationId = _simulationCounter
        };
        return report;
      }
    }
    
    public Profiler GetProfilerForTaskThread(int taskThreadIndex) {
      // Reads without the lock and returns null for an index that was never assigned.
      return _taskThreadProfilers[taskThreadIndex];
    }

    Profiler CreateProfiler(string name) {
      lock (_lock) {
        var result = new Profiler(name);
        _allProfilers.Add(result);
        return result;
      }
    }
  }
}
