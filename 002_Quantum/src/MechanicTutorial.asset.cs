/*
 * Mechanic tutorial data: each section loads a layout, lists goals with the number of
 * notifications needed to complete each, sets hurt restart events and an optional timer, and holds
 * an initial message.
 */
using Photon.Deterministic;
using System;

namespace Quantum
{
  [System.Serializable]
  public struct MechanicTutorialGoal
  {
    public HashString ID;
    public string     LocalizationID;
    public int        RequiredNotificationsToComplete;
  }
  
  [System.Serializable]
  public struct MechanicTutorialSection
  {
    public string               ID;
    public string               LayoutToLoad;
    public MechanicTutorialGoal[]     GoalIDs;

    public HurtEvents           HurtEvents;

    public bool                 HasTimer;
    /// <summary>
    /// A single FP here, whereas EscapeRoomCourse stores its TimerSeconds as an FP array.
    /// </summary>
    public FP                   TimerSeconds;
    public ActionOnTimerCompletion ActionOnTimerCompletion;
    
    [Inspector.Space(10f)]
    public string               InitialMessage;
  }

  public enum ActionOnTimerCompletion
  {
    CompleteSection = 0,
    FailSection     = 1
  }
}
