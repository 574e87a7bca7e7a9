/*
 * Measures wall-clock load phases. StartTracking clears the named breakpoints and records a start
 * time. RegisterBreakpoint opens a named timing, optionally closing every open one first, and
 * MarkBreackpointEnd stamps its end. FinishTrackingAndPrintResult builds a report of each
 * breakpoint's seconds to two decimals plus the total since StartTracking. All state is static, so
 * every caller shares one set of breakpoints.
 */
using System.Collections.Generic;
using System;
namespace Quantum {
  public class LoadDebugger {
    static Dictionary<string, BreakPoint> breakpoints = new Dictionary<string, BreakPoint>();
    private struct BreakPoint {
      public string Name;
      public DateTime StartTime;
      public DateTime EndTime;
      public bool Completed;
      public BreakPoint(string name, DateTime startTime) {
        this.Name = name;
        this.StartTime = startTime;
        this.EndTime = DateTime.MinValue;
        this.Completed = false;
      }
    }
    static DateTime initialTime;
    public static void StartTracking() {
      breakpoints.Clear();
      initialTime = DateTime.Now;
    }
    public static void RegisterBreakpoint(string breackpointName, bool stopPreviousBreackpoints = false) {
      if (stopPreviousBreackpoints) {
        // Keys are copied first because closing a breakpoint writes back into the dictionary while
        // it is being walked.
        List<string> keyNames = new List<string>(breakpoints.Keys);
        for (int i = 0; i < keyNames.Count; i++) {
          string key = keyNames[i];
          if (!breakpoints[key].Completed) {
            MarkBreackpointEnd(breakpoints[key].Name);
          }
        }
      }
      // Registering a name that already exists keeps its first start time.
      if (!breakpoints.ContainsKey(breackpointName)) {
        breakpoints.Add(breackpointName, new BreakPoint(breackpointName, DateTime.Now));
      }
    }
    public static void MarkBreackpointEnd(string breackpointName) {
      if (breakpoints.ContainsKey(breackpointName)) {
        // BreakPoint is a struct, so the edited copy has to be stored back into the dictionary.
        BreakPoint b = breakpoints[breackpointName];
        b.EndTime = DateTime.Now;
        b.Completed = true;
        breakpoints[breackpointName] = b;
      }
    }
    public static void FinishTrackingAndPrintResult() {
      string result = "---Loading time report---\n";
      foreach (var key in breakpoints.Keys) {
        BreakPoint b = breakpoints[key];
        // Breakpoints still open are measured up to the current time.
        if (!b.Completed) {
          b.Completed = true;
          b.EndTime = DateTime.Now;
        }
        TimeSpan duration = b.EndTime - b.StartTime;
        var secondsString = duration.TotalSeconds.ToString("0.00");
        result += $"{b.Name}: {secondsString} s\n";
      }
      TimeSpan totalTime = DateTime.Now - initialTime;
      result += $"Total time: {totalTime.TotalSeconds.ToString("0.00")}";
    }
  }
}
