/*
 * Provides static forwarding points for an external host profiler. Init and InitThread store begin
 * and end callbacks; Start, End and their Debug counterparts invoke the main pair when it is set
 * and do nothing otherwise.
 */
using System;
using Photon.Deterministic;

namespace Quantum.Profiling {
  public static class HostProfiler {

    static Action<string> _profileStart;
    static Action         _profileEnd;
    static Action<string, string> _profileThreadStart;
    static Action                 _profileThreadEnd;

    public static void Init(Action<string> start, Action end) {
      _profileStart = start;
      _profileEnd   = end;
    }

    /// <summary>
    /// Stores the thread-level hooks apart from the main pair; the Start and End methods here call
    /// only the pair set by Init.
    /// </summary>
    public static void InitThread(Action<string,string> start, Action end) {
      _profileThreadStart = start;
      _profileThreadEnd   = end;
    }
    
    public static void Start(string sample) {
      if (_profileStart != null) {
        _profileStart(sample);
      }
    }

    public static void End() {
      if (_profileEnd != null) {
        _profileEnd();
      }
    }

    public static void StartDebug(string sample) {
      if (_profileStart != null) {
        _profileStart(sample);
      }
    }

    public static void EndDebug() {
      if (_profileEnd != null) {
        _profileEnd();
      }
    }
  }
}
