/*
 * Either starts campaign dialogue and slows game time, or starts the match for a recognized
 * campaign game mode.
 */
namespace Quantum.SpeedRunners.Classes 
{
  using static Log;

  public static class CampaignUtils 
  {
    public static void PlayCampaignDialogue(Frame frame, SpeedRunnersBaseGameMode mode, bool hasDialogue, GameSpeedModifier DialogueSpeedModifier)
    {
      Info("in utils");
      // When there is dialogue, the method returns early, so the match is not started on this
      // call.
      if (hasDialogue)
      {
        Info("utils dialogue");
        frame.Events.PlayCampaignDialogue();
        GameTimeManager.AddSpeedModifier(frame, DialogueSpeedModifier);
        return;
      }

      // Type patterns never match null, so a null mode falls through to the null case and logs an
      // error.
      switch (mode)
      {
        case CampaignRaceGameMode campaignRaceGameMode:
          campaignRaceGameMode.StartMatch(frame);
          break;
        case EscapeRoomGameMode escapeRoomMode:
          escapeRoomMode.StartMatch(frame);
          break;
        case BossFightGameMode bossFightMode:
          bossFightMode.StartMatch(frame);
          break;
        case null:
          Error("Mode is null!");
          break;
        // The mode is non-null here, so its runtime type can be logged.
        default:
          Warn($"Unhandled mode type: {mode.GetType()}");
          break;
      }
    }
  }
}
