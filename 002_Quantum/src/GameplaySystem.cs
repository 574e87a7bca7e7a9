/*
 * Runs the round lifecycle: allocates the winner, loser, eliminated, placement and obstacle
 * collections once, resets per-round globals and level setup from MapConfig and RuntimeConfig on
 * init and each round reset, then counts frames to fire intro and countdown events and start the
 * game. The map's LevelType picks the end condition: race ends on time or enough finishers,
 * survival on time or enough losers, team modes on time with unequal scores. Each end path runs
 * once, guarded by GameEnd, and passes players to MovementSystem for placement or elimination.
 */
using Photon.Deterministic;
using Quantum.Collections;

namespace Quantum
{
  public unsafe class GameplaySystem : SystemMainThread, IRoundReset
  {
    public void OnReset(Frame f)
    {
      InitRound(f);
    }

    public override void OnInit(Frame f)
    {
      // Allocated once here; InitRound clears only Winners, Losers and DynamicObstacles, so
      // Eliminated, Placement and GamePlayerCount carry across rounds.
      f.Global->Winners = f.AllocateList<PlayerRef>(8);
      f.Global->Losers = f.AllocateList<PlayerRef>(8);
      f.Global->Eliminated = f.AllocateList<PlayerRef>(8);
      f.Global->Placement = f.AllocateDictionary<byte, byte>(8);
      f.Global->GamePlayerCount = 0;

      f.Global->DynamicObstacles = f.AllocateDictionary<int, EntityRef>(8);

      InitRound(f);
    }

    private void InitRound(Frame f)
    {
        var winnerList = f.ResolveList(f.Global->Winners);
        var loserList = f.ResolveList(f.Global->Losers);

        var dynamicObstacles = f.ResolveDictionary(f.Global->DynamicObstacles);

        winnerList.Clear();
        loserList.Clear();

        dynamicObstacles.Clear();

        // The scaled random value is truncated to 0..31.
        f.Global->SpawnOffset = (f.RNG->Next() * 32).AsInt; //smallest spawnpoint list size

        f.Global->FrameTimer = 0;
        
        f.Global->GameStart = false;
        f.Global->GameEnd = false;
        f.Global->RoundPlayerCount = 0;

        f.Global->TeamACount = 0;
        f.Global->TeamBCount = 0;

        // RoundNumber grows by one on every InitRound, including the call from OnInit, and the
        // runtime override replaces it. Without a MaxQualified override, round 1 qualifies 16
        // players, round 2 qualifies 8 and later rounds one.
        f.Global->RoundNumber++;
        if (f.RuntimeConfig.OverrideRoundNumber) f.Global->RoundNumber = f.RuntimeConfig.RoundNumber;

        if (f.RuntimeConfig.OverrideMaxQualified) f.Global->MaxQualified = f.RuntimeConfig.MaxQualified;
        else
        {
            if (f.Global->RoundNumber == 1) f.Global->MaxQualified = 16; //16
            else if (f.Global->RoundNumber == 2) f.Global->MaxQualified = 8; //8
            else f.Global->MaxQualified = 1; //1                                                   
        }



        var mapConfig = f.FindAsset<MapConfig>(f.Map.UserAsset.Id);

        f.Global->PhysicsSettings.Gravity = new FPVector3(FP._0, mapConfig.Gravity, FP._0);

        //Level setup
        if (mapConfig.UseRandomGoal)
        {
          // Keeps one goal index in 0..Length-1 and disables the static colliders of all the
          // others; with three goals and Next() 0.5, 1.5 truncates to index 1.
          int i = (int)FPMath.Clamp(f.RNG->Next() * mapConfig.Goals.Length, FP._0, mapConfig.Goals.Length - 1);

          f.Global->RandomGoal = i;

          for (int j = 0; j < mapConfig.Goals.Length; j++)
          {
            int goalIndex = mapConfig.Goals[j];

            if (f.Global->RandomGoal != j) f.Physics3D.SceneMesh.DisableStaticCollider(f, goalIndex);
          }
        }

        f.Global->HasHexagons = mapConfig.HasHexagons;
        f.Global->GameType = (int)mapConfig.type;

        // Round length in seconds: the runtime override wins, then a fixed 360 from round 3 on,
        // then the map's own value.
        if (f.RuntimeConfig.OverrideRoundTime) f.Global->RoundTime = f.RuntimeConfig.RoundTime;
        else if (f.Global->RoundNumber >= 3) f.Global->RoundTime = 360;
        else f.Global->RoundTime = mapConfig.RoundTime;


        // Rebuilt each round from every entity carrying MapEntityIndex, keyed by its Index.
        foreach ((var entity, var index) in f.Unsafe.GetComponentBlockIterator<MapEntityIndex>())
        {
          dynamicObstacles.Add(index->Index, entity);
        }
    }

    public override void Update(Frame f)
    {
        //Timer
        f.Global->FrameTimer++;
        int time = f.Global->FrameTimer;

        // Level pick
        if (time == f.RuntimeConfig.LevelPickFrame) f.Events.OnLevelPicked();

        // Level intro
        if (time == f.RuntimeConfig.LevelIntroFrame) f.Events.OnLevelIntroStart();

        // Start timer
        if (time == f.RuntimeConfig.StartTimerFrame) f.Events.OnStartTimer();

        // Game start timer
        for (int i = 3; i >= 1; i--)
        {
          // Fires the countdown 3, 2 and 1 seconds before GameStartFrame; with UpdateRate 60 and
          // GameStartFrame 600 that is frames 420, 480 and 540.
          if (time == f.RuntimeConfig.GameStartFrame - (i * f.UpdateRate)) f.Events.OnGameStarting(i);
        }

        // Game start
        if (time == f.RuntimeConfig.GameStartFrame)
        {
          if (f.Global->GameStart == false)
          {
            f.Events.GameStart(f.Global->RoundNumber);
            f.Global->GameStart = true;
          }
        }

        // currentFrame is negative before the start, and endFrame turns seconds into frames:
        // RoundTime 360 at 60 Hz ends 21600 frames after GameStartFrame.
        int currentFrame = time - f.RuntimeConfig.GameStartFrame;
        int endFrame = f.UpdateRate * f.Global->RoundTime;

        var mapConfig = f.FindAsset<MapConfig>(f.Map.UserAsset.Id);

        if (mapConfig.type == LevelType.RACE)
        {
          // A race ends when time runs out or the winners list reaches MaxQualified; anyone not
          // finished by then is eliminated.
          var winners = f.ResolveList(f.Global->Winners);
          var losers = f.ResolveList(f.Global->Losers);

          //Round end
          if (currentFrame >= endFrame || winners.Count >= f.Global->MaxQualified)
          {
            //end match for all players
            if (f.Global->GameEnd == false)
            {
              foreach ((var entity, var player) in f.Unsafe.GetComponentBlockIterator<FallGirl>())
              {
                if (f.Unsafe.TryGetPointer(entity, out FallGirl* fallGirl))
                {
                  if (fallGirl->Finished <= 0)
                  {
                    f.Events.PlayerEliminated(fallGirl->Player, f.Global->RoundNumber);
                    MovementSystem.EliminatePlayer(f, fallGirl, entity);
                  };
                }
              }

              f.Events.GameEnd(f.Global->RoundNumber);
              f.Global->GameEnd = true;
            }
          }
        }
        else if (mapConfig.type == LevelType.SURVIVE)
        {
          if (f.Global->GameStart == true)
          {
            var losers = f.ResolveList(f.Global->Losers);
            var eliminated = f.ResolveList(f.Global->Eliminated);

            // The round ends once enough players are lost to leave MaxQualified standing, with at
            // least one loss required: 10 players and 8 qualifying end after 2 losses, while 1
            // player with 1 qualifying still needs 1.
            int maxEliminated = f.Global->RoundPlayerCount - f.Global->MaxQualified;
            if (maxEliminated < 1) maxEliminated = 1;

            if (currentFrame >= endFrame || losers.Count >= maxEliminated)
            {
              if (f.Global->GameEnd == false)
              {
                foreach ((var entity, var player) in f.Unsafe.GetComponentBlockIterator<FallGirl>())
                {
                  if (f.Unsafe.TryGetPointer(entity, out FallGirl* fallGirl))
                  {
                    if (fallGirl->Finished <= 0)
                    {
                      // End game for all players
                      f.ResolveList(f.Global->Winners).Add(fallGirl->Player);
                      // Every player still unfinished at the end counts as a winner with placement
                      // 1.
                      fallGirl->Finished = 1;

                      MovementSystem.SetPlacement(f, fallGirl, 1);
                      f.Events.PlayerFinished(fallGirl->Player, f.Global->RoundNumber);
                    }
                  }
                }

                f.Events.GameEnd(f.Global->RoundNumber);
                f.Global->GameEnd = true;
              }
            }
          }
        }
        else if (mapConfig.type == LevelType.TEAM_FOOTBALL || mapConfig.type == LevelType.TEAM_ROCKET)
        {
          //team footbal and rocket league
          if (f.Global->GameStart == true)
          {
            // Ends only after time is up and the scores differ, so a tie keeps the round running
            // past endFrame until a goal breaks it.
            if (currentFrame >= endFrame && f.Global->TeamAScore != f.Global->TeamBScore && !f.Global->GameEnd)
            {
              var winners = f.ResolveList(f.Global->Winners);
              var losers = f.ResolveList(f.Global->Losers);

              int winnerTeam = 0;
              // Team A is 0 and team B wins only with a strictly higher score; every player is
              // then sorted by TeamID, including any already marked finished.
              if (f.Global->TeamBScore > f.Global->TeamAScore) winnerTeam = 1;

              foreach ((var entity, var player) in f.Unsafe.GetComponentBlockIterator<FallGirl>())
              {
                if (f.Unsafe.TryGetPointer(entity, out FallGirl* fallGirl))
                {
                  if (fallGirl->TeamID == winnerTeam)
                  {
                    winners.Add(fallGirl->Player);
                    fallGirl->Finished = 1;

                    MovementSystem.SetPlacement(f, fallGirl, 1);
                    f.Events.PlayerFinished(fallGirl->Player, f.Global->RoundNumber);
                  }
                  else
                  {
                    f.Events.PlayerEliminated(fallGirl->Player, f.Global->RoundNumber);
                    MovementSystem.EliminatePlayer(f, fallGirl, entity);
                  }
                }
              }

              f.Events.GameEnd(f.Global->RoundNumber);
              f.Global->GameEnd = true;
            }
          }
        }
    }
  }
}
