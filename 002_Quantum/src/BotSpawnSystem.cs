/*
 * Once per match, after a quarter of the configured game-start frame has passed, creates a player
 * for each configured bot through MovementSystem.CreatePlayer. The OnlineBotInit global flag stops
 * it from running again.
 */
namespace Quantum
{
  public unsafe class BotSpawnSystem : SystemMainThread, IRoundReset
  {
    /// <summary>
    /// Does nothing, so round resets leave OnlineBotInit and the existing bots as they are.
    /// </summary>
    public void OnReset(Frame f)
    {
    }

    public override void Update(Frame f)
    {
      CheckFillBots(f);
    }

    private void CheckFillBots(Frame f)
    {
      if (f.RuntimeConfig.BotCount <= 0)
      {
        return;
      }

      // Example: a GameStartFrame of 240 gives 60, so bots are created on frame 61.
      int spawnFrame = f.RuntimeConfig.GameStartFrame / 4;
      if (!f.Global->OnlineBotInit && f.Number > spawnFrame)
      {
        for (int i = 0; i < f.RuntimeConfig.BotCount; i++)
        {
          CreateBot(f, f.RuntimeConfig.Bots[i]);
        }
        f.Global->OnlineBotInit = true;
      }
    }

    private void CreateBot(Frame f, RuntimePlayer botDef)
    {
      MovementSystem.CreatePlayer(f, (PlayerRef)botDef.playerID);
    }
  }
}
