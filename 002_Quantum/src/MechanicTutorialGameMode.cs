/*
 * Runs a tutorial split into sections, keeping progress on a manager component that is created on
 * first use. OnSectionInfoSetup loads a section's goals and timer and shows its opening message;
 * OnDialogueFinished then starts play. After the initial countdown, each update ticks the optional
 * section timer, which completes or restarts the section when it runs out. ClearGoal counts down
 * goal notifications and completes the section when the last goal is removed, while
 * OnCharacterHurt restarts it for the attack types the section flags. SectionCompleted guards
 * CompleteSection and RestartSection, so only the first outcome in a section takes effect.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Quantum.SpeedRunners.Classes;

  [System.Serializable]
  public unsafe class MechanicTutorialGameMode : SpeedRunnersBaseGameMode
  {
    public static HashString FreezeAttackData = new HashString("Freeze");
    public static HashString LethalObstacleAttackData = new HashString("LethalObstacle");
    public static HashString GoldenHookAttackData = new HashString("GoldenHook");

    [Header("Tutorial Data")]
    public HashString LevelToLoad;
    public MechanicTutorialSection[] Sections;

    public GameSpeedModifier InitialMessageSpeedModifier = new GameSpeedModifier(new HashString("InitialMessage"), FP._0, true);
    public GameSpeedModifier EndSlowDownSpeedModifier = new GameSpeedModifier(new HashString("InitialMessage"), FP._0_20, true);

    /// <summary>
    /// When no manager exists, it creates one with default values and searches again, so callers
    /// get a manager on first use.
    /// </summary>
    public static bool TryFindManager(Frame frame, out MechanicTutorialGameModeManager* tutorialManager)
    {
      var filter = frame.Filter<MechanicTutorialGameModeManager>();
      if (filter.NextUnsafe(out var entity, out tutorialManager))
      {
        return true;
      }

      entity = frame.Create();
      frame.Set<MechanicTutorialGameModeManager>(entity, default);
      return MechanicTutorialGameMode.TryFindManager(frame, out tutorialManager);
    }

    public override void OnLoadingFinished(Frame frame)
    {
      base.OnLoadingFinished(frame);
      this.StartCharactersEntrance(frame);

      // Clears any slowdown left by a finished section, then freezes time at speed 0 while the
      // opening message shows.
      GameTimeManager.RemoveSpeedModifier(frame, this.EndSlowDownSpeedModifier.ID.Hash);
      GameTimeManager.AddSpeedModifier(frame, this.InitialMessageSpeedModifier);
      frame.Events.MechanicTutorialStarted();
    }

    public override void OnUpdate(Frame frame)
    {
      base.OnUpdate(frame);

      // Check if the match has been initialized before starting the course update
      // During this period players have start locked and can't play
      if (this.IsInitialCountdownFinished(frame) == false)
      {
        // Nothing else runs until this countdown completes; EndCharactersEntrance runs in the
        // update where it finishes.
        this.UpdateInitialCountdown(frame, out bool countdownFinished);
        if (countdownFinished == false)
        {
          return;
        }

        this.EndCharactersEntrance(frame);
      }

      if (MechanicTutorialGameMode.TryFindManager(frame, out MechanicTutorialGameModeManager* tutorialManager) == true)
      {
        // SectionIndex must be a valid index into Sections; a newly created manager starts at 0.
        MechanicTutorialSection currentSection = this.Sections[tutorialManager->SectionIndex];
        // The timer ticks only while the section is open, has a timer and has frames left, so the
        // completion action fires once.
        if (tutorialManager->SectionCompleted == false && currentSection.HasTimer == true && FrameCountUtils.IsFrameCountDownComplete(tutorialManager->RemainingTimerFrames) == false)
        {
          tutorialManager->RemainingTimerFrames = FrameCountUtils.UpdateFrameCountdown(frame, tutorialManager->RemainingTimerFrames);
          if (FrameCountUtils.IsFrameCountDownComplete(tutorialManager->RemainingTimerFrames) == true)
          {
            switch (currentSection.ActionOnTimerCompletion)
            {
              case ActionOnTimerCompletion.CompleteSection:
                {
                  this.CompleteSection(frame, tutorialManager);
                }
                break;
              case ActionOnTimerCompletion.FailSection:
                {
                  this.RestartSection(frame, tutorialManager);
                }
                break;
            }
          }
        }
      }
    }

    public void OnSectionInfoSetup(Frame frame, int currentSectionIndex)
    {
      if (MechanicTutorialGameMode.TryFindManager(frame, out MechanicTutorialGameModeManager* tutorialManager) == true)
      {
        MechanicTutorialSection section = this.Sections[currentSectionIndex];
        tutorialManager->SectionIndex = currentSectionIndex;
        // Reopening the section lets CompleteSection and RestartSection act again.
        tutorialManager->SectionCompleted = false;
        if (frame.TryResolveList(tutorialManager->Goals, out QList<RuntimeMechanicTutorialGoal> runtimeGoals) == true)
        {
          // The goal list is rebuilt from the section; a section with no goals starts with an
          // empty list, which ClearGoal never completes.
          runtimeGoals.Clear();
          for (int i = 0; i < section.GoalIDs.Length; i++)
          {
            // store the goals on the controller
            MechanicTutorialGoal tutorialGoal = section.GoalIDs[i];
            runtimeGoals.Add(new RuntimeMechanicTutorialGoal { ID = tutorialGoal.ID.Hash, RequiredNotificationsToComplete = tutorialGoal.RequiredNotificationsToComplete });
          }
        }

        if (section.HasTimer == true)
        {
          // For example, TimerSeconds of 5 gives 5 * SecondsToFrame frames.
          tutorialManager->RemainingTimerFrames = section.TimerSeconds * MathUtils.SecondsToFrame;
          tutorialManager->TotalTimerFrames = tutorialManager->RemainingTimerFrames;
        }

        frame.Events.ShowDialogue((QString64)section.InitialMessage);
        frame.Events.PlayStageMusic();
      }
    }

    public void OnDialogueFinished(Frame frame)
    {
      frame.Events.MechanicTutorialGoalsUpdated(); //needed for the case of repeating the same section
      this.StartMatch(frame);
    }

    public override void OnCharacterHurt(Frame frame, EntityRef characterEntity, int attackDataID)
    {
      if (MechanicTutorialGameMode.TryFindManager(frame, out MechanicTutorialGameModeManager* tutorialManager) == true)
      {
        MechanicTutorialSection section = this.Sections[tutorialManager->SectionIndex];
        if (attackDataID == MechanicTutorialGameMode.FreezeAttackData)
        {
          if (section.HurtEvents.RestartOnFreeze == true)
          {
            this.RestartSection(frame, tutorialManager);
          }
        }
        else if (attackDataID == MechanicTutorialGameMode.LethalObstacleAttackData)
        {
          if (section.HurtEvents.RestartOnLethalObstacleHit == true)
          {
            this.RestartSection(frame, tutorialManager);
          }
        }
        else if (attackDataID == MechanicTutorialGameMode.GoldenHookAttackData)
        {
          if (section.HurtEvents.RestartOnGoldenHookHit == true)
          {
            this.RestartSection(frame, tutorialManager);
          }
        }
      }
    }

    /// <summary>
    /// Decrements the first goal with this ID that still needs notifications; for example, a goal
    /// requiring 3 is removed on the third call. The section completes once the list is empty.
    /// </summary>
    public void ClearGoal(Frame frame, int goalID)
    {
      if (MechanicTutorialGameMode.TryFindManager(frame, out MechanicTutorialGameModeManager* tutorialManager) == false || frame.TryResolveList(tutorialManager->Goals, out QList<RuntimeMechanicTutorialGoal> goalList) == false)
      {
        return;
      }

      int goalIndexToRemove = -1;
      for (int i = 0; i < goalList.Count; i++)
      {
        RuntimeMechanicTutorialGoal* tutorialGoal = goalList.GetPointer(i);
        if (tutorialGoal->ID == goalID && tutorialGoal->RequiredNotificationsToComplete > 0) //found a goal that hasn't been cleared already
        {
          tutorialGoal->RequiredNotificationsToComplete--;
          if (tutorialGoal->RequiredNotificationsToComplete == 0) //if goal complete mark for removal
          {
            goalIndexToRemove = i;
          }

          break;
        }
      }

      // UI view events
      frame.Events.MechanicTutorialGoalsUpdated();

      if (goalIndexToRemove != -1)
      {
        goalList.RemoveAt(goalIndexToRemove);
        // Completion is checked only after a removal, so an empty list with nothing removed does
        // not complete the section.
        if (goalList.Count <= 0)
        {
          this.CompleteSection(frame, tutorialManager);
        }
      }
    }

    protected void StartMatch(Frame frame)
    {
      GameTimeManager.RemoveSpeedModifier(frame, this.InitialMessageSpeedModifier.ID.Hash);
      frame.Events.MatchStarted();

      this.StartInitialTimer(frame);
      this.EnablePlayersInput(frame);
    }

    /// <summary>
    /// Slows time, disables input and signals either the next section or the end of the tutorial;
    /// for example, index 2 with three sections raises MechanicTutorialCompleted.
    /// </summary>
    protected void CompleteSection(Frame frame, MechanicTutorialGameModeManager* tutorialManager)
    {
      if (tutorialManager->SectionCompleted == true)
      {
        return;
      }

      tutorialManager->SectionCompleted = true;
      GameTimeManager.AddSpeedModifier(frame, this.EndSlowDownSpeedModifier);

      this.DisablePlayersInput(frame);
      if (tutorialManager->SectionIndex + 1 < this.Sections.Length) // set next section on the UI
      {
        frame.Events.TutorialSectionFinished();
      }
      else
      {
        frame.Events.MechanicTutorialCompleted();
      }
    }

    protected void RestartSection(Frame frame, MechanicTutorialGameModeManager* tutorialManager)
    {
      if (tutorialManager->SectionCompleted == true)
      {
        return;
      }

      // Marks the section done so the timer stops and later complete or restart calls are ignored
      // until OnSectionInfoSetup runs again.
      tutorialManager->SectionCompleted = true;
      frame.Events.RestartTutorialSection();
    }
  }
}
