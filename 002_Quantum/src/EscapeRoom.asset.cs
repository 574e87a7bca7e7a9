/*
 * One escape room course: its ID, the level and layout to load, and optional timer settings.
 */
using Photon.Deterministic;
using System;

namespace Quantum
{
  [Serializable]
  public struct EscapeRoomCourse
  {
    public string         ID;
    public HashString     LevelToLoad;
    public string         LayoutToLoad;
    
    // Timer management #
    public bool           HasTimer;
    public FP[]           TimerSeconds;
    /// <summary>
    /// The field has the same name as the OnTimerCompletion enum type, which C# allows.
    /// </summary>
    public OnTimerCompletion OnTimerCompletion;
  }
  
    public enum OnTimerCompletion
    {
      CompleteCourse  = 0,
      FailCourse      = 1
    }
}
