/*
 * Tutorial race that holds the match back until a dialogue closes. OnInfoSetup decides how it
 * starts: for the initial section it disables the blastzone, shows InitialMessage and applies
 * DialogueSpeedModifier, and OnDialogueFinished later calls StartMatch; any other section starts
 * at once. Tutorial flags live on a RaceTutorialGameModeManager that TryFindManager creates on
 * first use.
 */
namespace Quantum
{
  using Photon.Deterministic;
  using Quantum.Inspector;

  [System.Serializable]
  public class RaceTutorialGameMode : RaceGameMode
  {
    [Header("Tutorial Specific")]
    public string InitialMessage;
    public string SuddenDeathMessageID = "SuddenDeathPrompt";
    public GameSpeedModifier DialogueSpeedModifier = new GameSpeedModifier(new HashString("InitialMessage"), FP._0, true);

    /// <summary>
    /// Always returns true: when no manager exists it creates one with default values and searches
    /// again, so the recursion goes only one level deep.
    /// </summary>
    public static unsafe bool TryFindManager(Frame frame, out RaceTutorialGameModeManager* tutorialManager)
    {
      var filter = frame.Filter<RaceTutorialGameModeManager>();

      if (filter.NextUnsafe(out _, out tutorialManager))
      {
        return true;
      }

      var entity = frame.Create();
      frame.Set(entity, new RaceTutorialGameModeManager());

      return TryFindManager(frame, out tutorialManager);
    }
    /// <summary>
    /// Keeps OnLoadingFinished from starting the match; OnInfoSetup or OnDialogueFinished starts it
    /// instead.
    /// </summary>
    protected override bool StartMatchAutomatically()
    {
      return false;
    }
    protected override void StartMatch(Frame frame)
    {
      base.StartMatch(frame);
    }

    public override void OnLoadingFinished(Frame frame)
    {
      base.OnLoadingFinished(frame);
      frame.Events.RaceTutorialLoadedAndReady();
      frame.Events.ShowTutorialStagePrompts();
    }

    /// <summary>
    /// The first lap completion only records the lap count. Later ones raise OnLapFinished only on
    /// a new highest lap, so each lap number fires once across all characters.
    /// </summary>
    public override unsafe void OnLapCompleted(Frame frame, EntityRef checkpointEntity, EntityRef characterEntity)
    {
      base.OnLapCompleted(frame, checkpointEntity, characterEntity);

      if (EntityUtils.TryGetSpeedRunnersCharacter(frame, characterEntity, out SpeedRunnersCharacter* character) == false)
      {
        return;
      }

      if (TryFindManager(frame, out RaceTutorialGameModeManager* manager))
      {
        // Start first sequence after characters do there first lap
        if (manager->StartedFirstLap == false)
        {
          manager->StartedFirstLap = true;
          manager->HighestLap = character->Laps;
        }
        else if (character->Laps > manager->HighestLap)
        {
          manager->HighestLap = character->Laps;
          frame.Events.OnLapFinished(default, characterEntity);
        }
      }
    }

    /// <summary>
    /// Shows the sudden death dialogue only the first time sudden death starts, and applies the
    /// dialogue speed modifier until OnDialogueFinished removes it.
    /// </summary>
    public override unsafe void OnSuddenDeathStart(Frame frame, bool fromTime = false)
    {
      base.OnSuddenDeathStart(frame, fromTime);

      if (TryFindManager(frame, out RaceTutorialGameModeManager* manager))
      {
        if (manager->DisplayedSuddenDeathPrompt == false)
        {
          // Add dialogue pause
          manager->IsSuddenDeathPromptVisible = true;
          manager->DisplayedSuddenDeathPrompt = true;
          frame.Events.ShowDialogue(SuddenDeathMessageID);
          GameTimeManager.AddSpeedModifier(frame, DialogueSpeedModifier);
        }
      }
    }

    /// <summary>
    /// While the prompt is visible the blastzone knocks no one out; otherwise the race rules
    /// decide.
    /// </summary>
    public override unsafe bool OnCharacterEnterBlastzone(Frame frame, BlastzoneEdge blastzoneEdge, EntityRef entity)
    {
      if (TryFindManager(frame, out RaceTutorialGameModeManager* manager))
      {
        // Prevent knock outs while the sudden death prompt is visible
        if (manager->IsSuddenDeathPromptVisible)
        {
          return false;
        }
      }

      return base.OnCharacterEnterBlastzone(frame, blastzoneEdge, entity);
    }

    /// <summary>
    /// The initial-section check comes before the prompt flag is cleared, so closing the sudden
    /// death prompt never calls StartMatch again. Both dialogues remove the same modifier.
    /// </summary>
    public unsafe void OnDialogueFinished(Frame frame)
    {
      if (TryFindManager(frame, out RaceTutorialGameModeManager* manager) == false)
      {
        return;
      }

      if (manager->IsInitialSection && manager->IsSuddenDeathPromptVisible == false)
      {
        StartMatch(frame);
      }

      if (manager->IsSuddenDeathPromptVisible)
      {
        manager->IsSuddenDeathPromptVisible = false;
      }

      GameTimeManager.RemoveSpeedModifier(frame, DialogueSpeedModifier.ID.Hash);
    }

    internal unsafe void OnInfoSetup(Frame frame, bool isInitialSection)
    {
      if (TryFindManager(frame, out RaceTutorialGameModeManager* manager) == false)
      {
        return;
      }

      manager->IsInitialSection = isInitialSection;

      if (manager->IsInitialSection)
      {
        if (SpeedRunnersBlastzone.TryFind(frame, out SpeedRunnersBlastzone* blastzone))
        {

          blastzone->Disable(frame);
        }

        // Show the initial message in the dialogue box and pause the game
        frame.Events.ShowDialogue(InitialMessage);
        GameTimeManager.AddSpeedModifier(frame, DialogueSpeedModifier);
      }
      else
      {
        StartMatch(frame);
      }
    }
  }
}
